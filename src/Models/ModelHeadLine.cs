/*
 * Describes headline items as the JSON {"data":{"items":[...]}}: ModelHeadLineRoot wraps
 * ModelHeadLineData, whose Items list starts empty and holds ModelHeadLine entries.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornezo.Models;

/// <summary>
/// A post placed at a headline location; PostType decides which page opens it.
/// </summary>
public partial class ModelHeadLine : ObservableObject
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("title")] public string Title { get; set; }
    [JsonPropertyName("short_title")] public string ShortTitle { get; set; }
    [JsonPropertyName("spot_title")] public string SpotTitle { get; set; }
    [JsonPropertyName("image_s")] public string ImageS { get; set; }
    [JsonPropertyName("link")] public string Link { get; set; }
    [JsonPropertyName("post_type")] public string PostType { get; set; }

    /// <summary>
    /// Unlike ModelArticle there is no Color here; IsFavorite is the only observable, generated
    /// property, and its JSON key follows the serializer options.
    /// </summary>
    [ObservableProperty] bool isFavorite;
}

public class ModelHeadLineData
{
    [JsonPropertyName("items")] public List<ModelHeadLine> Items { get; set; } = new();
}

public class ModelHeadLineRoot
{
    [JsonPropertyName("data")] public ModelHeadLineData Data { get; set; }
}
