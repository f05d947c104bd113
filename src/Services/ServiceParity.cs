/*
 * Fetches currency, gold and commodity figures from three REST endpoints. Each method starts from
 * an empty result and replaces it only when the response text is non-empty. On an exception it
 * shows an alert on the main thread, writes no log entry, and returns the empty result.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceParity
    {
        /// <summary>
        /// Returns the whole ModelParityRoot rather than a list, or a new empty root on an empty
        /// response or failure.
        /// </summary>
        public async Task<ModelParityRoot> GetSessionStats()
        {
            var retval = new ModelParityRoot();
            try
            {
                string str = Utils.RestAPICall("/api/v6/foreks/finance-currency");
                if (str != "")
                {
                    retval = JsonSerializer.Deserialize<ModelParityRoot>(str)!;
                }
            }
            catch (Exception)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Pariteler okunamadı", "Bağlantı hatası pariteler okunamadı", "Tamam"));
            }
            return retval;
        }

        public async Task<List<ModelParity>> GetGoldStats()
        {
            var retval = new List<ModelParity>();
            try
            {
                string str = Utils.RestAPICall("/api/v6/foreks/gold");
                if (str != "")
                {
                    // Gold and commodity responses are bare JSON arrays deserialized straight into
                    // ModelParity lists.
                    retval = JsonSerializer.Deserialize<List<ModelParity>>(str)!;
                }
            }
            catch (Exception)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Altın okunamadı", "Bağlantı hatası altın okunamadı", "Tamam"));
            }
            return retval;
        }

        public async Task<List<ModelParity>> GetEmtiaStats()
        {
            var retval = new List<ModelParity>();
            try
            {
                string str = Utils.RestAPICall("/api/v6/foreks/emtia");
                if (str != "")
                {
                    retval = JsonSerializer.Deserialize<List<ModelParity>>(str)!;
                }
            }
            catch (Exception)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Emtiya okunamadı", "Bağlantı hatası emtiya okunamadı", "Tamam"));
            }
            return retval;
        }
    }
}
