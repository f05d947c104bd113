using System.Text.Json.Serialization;

namespace Lornezo.Models;

public class ModelImage
{
    [JsonPropertyName("url")] public string Url { get; set; }
}

/// <summary>
/// A whole post from /post/{id}: body, large image and, for columns, the author.
/// </summary>
public class ModelNews
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("title")] public string Title { get; set; }
    [JsonPropertyName("summary")] public string Summary { get; set; }
    [JsonPropertyName("details")] public string Details { get; set; }
    [JsonPropertyName("publish_date")] public string PublishDate { get; set; }
    [JsonPropertyName("link")] public string Link { get; set; }
    [JsonPropertyName("image_l")] public ModelImage ImageL { get; set; } = new();
    [JsonPropertyName("author")] public ModelAuthor Author { get; set; }
    public bool IsFavorite { get; set; }
}

public class ModelNewsRoot
{
    [JsonPropertyName("data")] public ModelNews Data { get; set; }
}

public class ModelGalleryItem
{
    [JsonPropertyName("url")] public string Url { get; set; }
    [JsonPropertyName("summary_html")] public string SummaryHtml { get; set; }
}

/// <summary>
/// A gallery post: the post endpoint gives its items keyed by position; Gallery2 lists them for
/// binding.
/// </summary>
public class ModelGallery : ModelNews
{
    [JsonPropertyName("gallery")] public Dictionary<string, ModelGalleryItem> Gallery { get; set; }
    public List<ModelGalleryItem> Gallery2 { get; set; } = new();
}

public class ModelGalleryRoot
{
    [JsonPropertyName("data")] public ModelGallery Data { get; set; }
}
