/*
 * Fetches market index figures from the REST API. Returns an empty list on an empty response or
 * any failure, and a failure also shows an alert and is logged.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public partial class ServiceIndex
    {
        public async Task<List<ModelIndex>> GetSessionStats()
        {
            var retval = new List<ModelIndex>();
            try
            {
                string str = Utils.RestAPICall("/api/v6/foreks/endekses");
                if (str != "")
                {
                    // The response is a bare JSON array, deserialized straight into the list with
                    // no wrapper object.
                    retval = JsonSerializer.Deserialize<List<ModelIndex>>(str)!;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Endeksler okunamadı", "Bağlantı hatası endeksler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }
    }
}
