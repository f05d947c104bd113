/*
 * Fetches session statistics as JSON from the session-stats REST endpoint and deserializes them
 * into a root object; failures show an alert and are not rethrown.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;


namespace Lornezo.Services;

public class ServiceSessionStats
{
    public async Task<ModelSessionStatsRoot> GetSessionStats()
    {
        ModelSessionStatsRoot retval = new();
        try
        {
            string jsonResult = Utils.RestAPICall("/api/v6/foreks/session-stats/");
            // An empty string or an empty JSON array counts as no data and leaves the default
            // instance in place.
            if (jsonResult != "" && jsonResult != "[]")
            {
                retval = JsonSerializer.Deserialize<ModelSessionStatsRoot>(jsonResult);
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Seans istatistikleri okunamadı", "Bağlantı hatası seans istatistikleri okunamadı", "Tamam"));
            }
        }
        catch (Exception ex)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Seans istatistikleri okunamadı", "Bağlantı hatası seans istatistikleri okunamadı", "Tamam"));
        }

        // Holds the deserialized data, or the instance created at the start on any failure path
        // above.
        return retval;
    }
}
