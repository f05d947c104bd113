/*
 * Describes columnist payloads in two parallel forms with the same JSON keys: ModelAuthor, an
 * observable item with a display Color for bound lists, and ModelAuthorDaily, a plain copy for
 * today's columnists. Each comes wrapped as data.items through its Data and Root classes, and
 * ModelLastPost carries only the id and title of a latest column.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornezo.Models;

public class ModelLastPost
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("title")] public string Title { get; set; }
}

/// <summary>
/// A columnist with the latest column as LastPost.
/// </summary>
public partial class ModelAuthor : ObservableObject
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("email")] public string Email { get; set; }
    /// <summary>
    /// Initialized so an author whose payload lacks an image key still has a non-null Image to bind
    /// to.
    /// </summary>
    [JsonPropertyName("image")] public ModelImage Image { get; set; } = new();
    [JsonPropertyName("last_post")] public ModelLastPost LastPost { get; set; }

    /// <summary>
    /// Excluded from JSON, so the colour is set by the app after loading; ModelAuthorDaily has no
    /// such field and no change notification.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    Color color;
}

public class ModelAuthorData
{
    [JsonPropertyName("items")] public List<ModelAuthor> Items { get; set; } = new();
}

public class ModelAuthorRoot
{
    [JsonPropertyName("data")] public ModelAuthorData Data { get; set; }
}

/// <summary>
/// One of today's columnists; the home page caches these in dailywriters.json.
/// </summary>
public class ModelAuthorDaily
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("email")] public string Email { get; set; }
    [JsonPropertyName("image")] public ModelImage Image { get; set; } = new();
    [JsonPropertyName("last_post")] public ModelLastPost LastPost { get; set; }
}

public class ModelAuthorDataDaily
{
    [JsonPropertyName("items")] public List<ModelAuthorDaily> Items { get; set; } = new();
}

public class ModelAuthorRootDaily
{
    [JsonPropertyName("data")] public ModelAuthorDataDaily Data { get; set; }
}
