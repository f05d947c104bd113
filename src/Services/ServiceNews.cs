/*
 * Fetches article lists and single articles from the REST API, and reads and writes article lists
 * as JSON cache files in app data. Each network method starts from an empty result and fills it
 * only when the response text is non-empty. On an exception it shows an alert on the main thread,
 * logs the error and returns that empty result. Response shapes differ: /posts lists are wrapped
 * in Data.Items, article details in Data, and last-minute posts arrive as a bare data object with
 * Items.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceNews
    {
        /// <summary>
        /// category is placed as given into the category_id query value.
        /// </summary>
        public async Task<List<ModelArticle>> GetArticlesByCategory(string category)
        {
            var retval = new List<ModelArticle>();
            try
            {
                var str = Utils.RestAPICall($"/api/v6/posts?category_id={category}");
                if (str != "")
                {
                    var node = JsonSerializer.Deserialize<ModelArticleRoot>(str);
                    retval = node!.Data.Items;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Makaleler okunamadı", "Bağlantı hatası makaleler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }


        /// <summary>
        /// Calls the same post endpoint as the gallery service but deserializes the result into
        /// ModelNews. Returns a new ModelNews on an empty response or failure.
        /// </summary>
        public async Task<ModelNews> GetArticleDetailsById(string id)
        {
            var retval = new ModelNews();
            try
            {
                var str = Utils.RestAPICall($"/api/v6/post/{id}");
                if (str != "")
                {
                    var node = JsonSerializer.Deserialize<ModelNewsRoot>(str);
                    retval = node!.Data;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Makaleler okunamadı", "Bağlantı hatası makaleler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }


        /// <summary>
        /// Selects articles with the seo_news=true query and returns an empty list on an empty
        /// response or failure.
        /// </summary>
        public async Task<List<ModelArticle>> GetArticlesMostRead()
        {
            var retval = new List<ModelArticle>();
            try
            {
                var str = Utils.RestAPICall($"/api/v6/posts?seo_news=true");
                if (str != "")
                {
                    var node = JsonSerializer.Deserialize<ModelArticleRoot>(str);
                    retval = node!.Data.Items;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Çok okunan haberler okunamadı", "Bağlantı hatası makaleler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable, unlike the network methods, which
        /// return empty lists. No log entry is written.
        /// </summary>
        public List<ModelArticle>? GetArticlesFromCache(string path)
        {
            List<ModelArticle>? retval = null;
            path = Path.Combine(FileSystem.AppDataDirectory, path);
            try
            {
                retval = JsonSerializer.Deserialize<List<ModelArticle>>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                #pragma warning disable CS4014
                // The alert is fire-and-forget because the method is synchronous.
                MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Haberler cache üzerinden okunamadı", "Haberler okunamadı", "Tamam"));
                #pragma warning restore CS4014
            }
            return retval;
        }

        /// <summary>
        /// Replaces the whole file. Returns true on success, or false with an unawaited alert on
        /// any failure.
        /// </summary>
        public bool WriteArticlesToCache(List<ModelArticle> news, string path)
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
                MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Haberler cache'e yazılmadı", "Haberler okunamadı", "Tamam"));
                #pragma warning restore CS4014
                return false;
            }
        }


        /// <summary>
        /// start and end are positions: start 0 and end 10 send skip=0&amp;take=10. If end is below
        /// start, take is sent as a negative number.
        /// </summary>
        public async Task<List<ModelArticle>> GetArticlesLastMinute(int start, int end)
        {
            List<ModelArticle> retval = new List<ModelArticle>();
            try
            {
                var str = Utils.RestAPICall($"/api/v6/last-minute-posts?skip={start}&take={end - start}");
                if (str != "")
                {
                    // This endpoint's body is deserialized directly as ModelArticleData, not
                    // through ModelArticleRoot.
                    var node = JsonSerializer.Deserialize<ModelArticleData>(str);
                    retval = node!.Items;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Son dakika haberleri okunamadı", "Bağlantı hatası son dakika haberleri okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }
    }

}
