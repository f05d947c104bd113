/*
 * Fetches the rate-line entries as JSON from the header-data REST endpoint and deserializes them
 * into a list; on failure it alerts the user and rethrows the exception to the caller.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;


namespace Lornezo.Services;

public class ServiceRateLine
{
    public async Task<List<ModelRatesLine>> GetRates()
    {
        // Stays empty when the call returns an empty string.
        List<ModelRatesLine> retval = new();
        try
        {
            string jsonResult = Utils.RestAPICall("/api/v6/foreks/header-data");
            if (jsonResult != "")
            {
                retval = JsonSerializer.Deserialize<List<ModelRatesLine>>(jsonResult);
            }
        }
        catch (Exception ex) 
        {
            // A null anywhere in this chain makes the comparison null != 0 true, so the alert also
            // shows in that case.
            if (Application.Current.MainPage?.Navigation?.ModalStack?.Count != 0)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Üst bar bilgileri okunamadı", "Bağlantı hatası üst bar bilgileri okunamadı", "Tamam"));
            }
            throw ex;
        }
        return retval;
    }
}
