/*
 * Loads the headline list for one page location from the REST API, and saves or loads headline
 * lists as JSON files in the app data directory. The enum value picks the location id sent in the
 * query string. The cache methods are synchronous and report failures with an alert that is queued
 * but not awaited.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceHeadLine
    {
        public enum HeadLineTypes { Manşet, Üst, Piyasalar, SağManşet, SolManşet };
        public async Task<List<ModelHeadLine>> GetHeadLinesByCategory(HeadLineTypes type)
        {
            var retval = new List<ModelHeadLine>();
            try
            {
                string id;
                switch (type)
                {
                    case HeadLineTypes.Manşet:
                        id = "2";
                        break;
                    case HeadLineTypes.Üst:
                        id = "3";
                        break;
                    case HeadLineTypes.Piyasalar:
                        id = "4";
                        break;
                    case HeadLineTypes.SağManşet:
                        id = "5";
                        break;
                    case HeadLineTypes.SolManşet:
                        id = "8";
                        break;
                    // An integer cast to HeadLineTypes outside the five members falls back to
                    // location 2, the same as Manşet.
                    default:
                        id = "2";
                        break;
                }

                var str = Utils.RestAPICall($"/api/v6/headlines?location={id}");
                // An empty response keeps the empty list; otherwise the items come from Data.Items
                // of the wrapper.
                if (str != "")
                {
                    var root = JsonSerializer.Deserialize<ModelHeadLineRoot>(str);
                    retval = root!.Data.Items;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Başlıklar okunamadı", "Bağlantı hatası başlıklar okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }

        /// <summary>
        /// path is relative and joined to AppDataDirectory. Returns null, not an empty list, when
        /// the file is missing or its JSON fails to parse, so callers must check for null. No log
        /// entry is written.
        /// </summary>
        public List<ModelHeadLine>? GetArticlesFromCache(string path)
        {
            List<ModelHeadLine>? retval = null;
            path = Path.Combine(FileSystem.AppDataDirectory, path);
            try
            {
                retval = JsonSerializer.Deserialize<List<ModelHeadLine>>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                #pragma warning disable CS4014
                MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Manşet haberler cache üzerinden okunamadı", "Haberler okunamadı", "Tamam"));
                #pragma warning restore CS4014
            }
            return retval;
        }

        /// <summary>
        /// Overwrites the whole file. Returns false with an unawaited alert if serializing or
        /// writing fails.
        /// </summary>
        public bool WriteArticlesToCache(List<ModelHeadLine> news, string path)
        {
            try
            {
                path = Path.Combine(FileSystem.AppDataDirectory, path);
                var str = JsonSerializer.Serialize(news);
                File.WriteAllText(path, str);
                return true;
            }
            catch (Exception)
            {
                #pragma warning disable CS4014
                MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Manşet haberler cache'e yazılmadı", "Haberler okunamadı", "Tamam"));
                #pragma warning restore CS4014
                return false;
            }
        }

    }
}
