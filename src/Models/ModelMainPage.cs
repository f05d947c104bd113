/*
 * Maps the homepage JSON,
 * {"data":{"headlines":{...},"categories":{"market_line":...},"last_minutes":...,"top_read":...,"today_authors":...}},
 * through ModelMainPageRoot and its nested classes, and offers ModelMainPage as a flat holder for
 * the lists taken out of it.
 */
using System.Text.Json.Serialization;

namespace Lornezo.Models;

/// <summary>
/// The home page's sections, unpacked from the homepage payload. The lists start empty, so a
/// failed call still leaves lists to read.
/// </summary>
public class ModelMainPage
{
    public List<ModelHeadLine> Headline { get; set; } = new();
    public List<ModelHeadLine> HeadlineT { get; set; } = new();
    public List<ModelHeadLine> HeadlineR { get; set; } = new();
    public List<ModelArticle> MarketLine { get; set; } = new();
    public List<ModelArticle> LastMinute { get; set; } = new();
    public List<ModelArticle> TopRead { get; set; } = new();
    public List<ModelAuthorDaily> TodayAuthors { get; set; } = new();
}

public class ModelMainPageHeadlines
{
    /// <summary>
    /// The three headline sections reuse ModelHeadLineData; these wrapper properties have no
    /// initializer, so a section missing from the payload is null here and must be checked before
    /// its Items are read.
    /// </summary>
    [JsonPropertyName("headline")] public ModelHeadLineData Headline { get; set; }
    [JsonPropertyName("headline_t")] public ModelHeadLineData HeadlineT { get; set; }
    [JsonPropertyName("headline_r")] public ModelHeadLineData HeadlineR { get; set; }
}

public class ModelMainPageCategories
{
    [JsonPropertyName("market_line")] public ModelArticleData MarketLine { get; set; }
}

public class ModelMainPageData
{
    [JsonPropertyName("headlines")] public ModelMainPageHeadlines Headlines { get; set; }
    [JsonPropertyName("categories")] public ModelMainPageCategories Categories { get; set; }
    /// <summary>
    /// Last-minute and top-read lists share the article shape, and today_authors uses the Daily
    /// author type, matching the element types of the ModelMainPage lists.
    /// </summary>
    [JsonPropertyName("last_minutes")] public ModelArticleData LastMinutes { get; set; }
    [JsonPropertyName("top_read")] public ModelArticleData TopRead { get; set; }
    [JsonPropertyName("today_authors")] public ModelAuthorDataDaily TodayAuthors { get; set; }
}

public class ModelMainPageRoot
{
    [JsonPropertyName("data")] public ModelMainPageData Data { get; set; }
}
