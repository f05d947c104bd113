/*
 * Gives the shapes of the market payloads: ticker rates, session tops, indexes and parities, plus
 * an ad slot. The list properties are read straight from their own keys with no data wrapper and
 * no initializer, so an absent key leaves the list null.
 */
using System.Text.Json.Serialization;

namespace Lornezo.Models;

/// <summary>
/// One rate of the header ticker; UpDown is "up" or "down".
/// </summary>
public class ModelRatesLine
{
    [JsonPropertyName("name")] public string Name { get; set; }
    /// <summary>
    /// Price and Percent arrive as preformatted text, not numbers, so they are shown as given and
    /// would need parsing before any arithmetic.
    /// </summary>
    [JsonPropertyName("price")] public string Price { get; set; }
    [JsonPropertyName("percent")] public string Percent { get; set; }
    [JsonPropertyName("up_down")] public string UpDown { get; set; }
}

public class ModelSessionStats
{
    /// <summary>
    /// Session stats, indexes and parities carry their prices and percents as doubles, unlike the
    /// ticker rows.
    /// </summary>
    [JsonPropertyName("symbol")] public string Symbol { get; set; }
    [JsonPropertyName("price")] public double Price { get; set; }
    [JsonPropertyName("percent")] public double Percent { get; set; }
}

public class ModelSessionStatsRoot
{
    [JsonPropertyName("increasing")] public List<ModelSessionStats> Increasing { get; set; }
    [JsonPropertyName("decreasing")] public List<ModelSessionStats> Decreasing { get; set; }
    [JsonPropertyName("most_traded")] public List<ModelSessionStats> MostTraded { get; set; }
}

public class ModelIndex
{
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("symbol")] public string Symbol { get; set; }
    [JsonPropertyName("price")] public double Price { get; set; }
    [JsonPropertyName("percent")] public double Percent { get; set; }
    [JsonPropertyName("highest")] public double Highest { get; set; }
    [JsonPropertyName("lowest")] public double Lowest { get; set; }
    /// <summary>
    /// Time stays text, as received, and is not parsed into a date.
    /// </summary>
    [JsonPropertyName("time")] public string Time { get; set; }
}

public class ModelParity
{
    [JsonPropertyName("symbol")] public string Symbol { get; set; }
    [JsonPropertyName("bid")] public double Bid { get; set; }
    [JsonPropertyName("ask")] public double Ask { get; set; }
    [JsonPropertyName("percent")] public double Percent { get; set; }
}

public class ModelParityRoot
{
    /// <summary>
    /// Four groups of the same parity shape; each one is null when its key is absent from the
    /// payload.
    /// </summary>
    [JsonPropertyName("spot")] public List<ModelParity> Spot { get; set; }
    [JsonPropertyName("grand_bazaar")] public List<ModelParity> GrandBazaar { get; set; }
    [JsonPropertyName("parite")] public List<ModelParity> Parite { get; set; }
    [JsonPropertyName("tcmb")] public List<ModelParity> Tcmb { get; set; }
}

/// <summary>
/// An ad slot; the ad service is not part of this app's build, so nothing fills it.
/// </summary>
public class ModelAdvertisement
{
    /// <summary>
    /// These lower-case names carry no JsonPropertyName, so their JSON keys come from the names and
    /// the serializer options.
    /// </summary>
    public string iframe_url { get; set; }
    public string link { get; set; }
}
