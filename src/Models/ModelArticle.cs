/*
 * Holds the JSON shapes for posts and categories: ModelArticleRoot wraps a ModelArticleData whose
 * Items list holds ModelArticle objects, and ModelCategoryRoot does the same for ModelCategory, so
 * both payloads read as {"data":{"items":[...]}}. Each article nests its ModelCategory under the
 * "category" key.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornezo.Models;

/// <summary>
/// A post as the list endpoints give it; also what the caches and the favourites file hold.
/// </summary>
public partial class ModelArticle : ObservableObject
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("title")] public string Title { get; set; }
    [JsonPropertyName("summary")] public string Summary { get; set; }
    [JsonPropertyName("publish_date")] public string PublishDate { get; set; }
    [JsonPropertyName("link")] public string Link { get; set; }
    [JsonPropertyName("image_s")] public string ImageS { get; set; }
    [JsonPropertyName("image")] public string Image { get; set; }
    [JsonPropertyName("category")] public ModelCategory Category { get; set; }

    /// <summary>
    /// The generated IsFavorite property raises change notifications and has no JsonPropertyName,
    /// so its JSON key follows the serializer options in use.
    /// </summary>
    [ObservableProperty] bool isFavorite;

    /// <summary>
    /// JsonIgnore keeps the display colour out of the caches and favourites; because the generated
    /// Color property notifies, a bound view repaints when a caller assigns it, as PageArticles
    /// does.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    Color color;
}

public class ModelArticleData
{
    /// <summary>
    /// Starts empty, so a payload without an items key still yields a list to iterate.
    /// </summary>
    [JsonPropertyName("items")] public List<ModelArticle> Items { get; set; } = new();
}

public class ModelArticleRoot
{
    [JsonPropertyName("data")] public ModelArticleData Data { get; set; }
}

public partial class ModelCategory : ObservableObject
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; }

    [ObservableProperty]
    [property: JsonIgnore]
    Color color;
}

public class ModelCategoryData
{
    [JsonPropertyName("items")] public List<ModelCategory> Items { get; set; } = new();
}

public class ModelCategoryRoot
{
    [JsonPropertyName("data")] public ModelCategoryData Data { get; set; }
}
