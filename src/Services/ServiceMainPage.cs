/*
 * Fetches the home page payload for a fixed category id. It copies the headline, market,
 * last-minute, most-read and author lists into one ModelMainPage.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceMainPage
    {
        public async Task<ModelMainPage> GetHomePage()
        {
            var retval = new ModelMainPage();
            ModelMainPageData? data = null;
            try
            {
                var str = Utils.RestAPICall("/api/v6/homepage?category_id=63cfd4c0098a41671a443235");
                // An empty response leaves data null, so the first copy below throws. The catch
                // then shows an alert, logs the error and returns the empty model.
                if (str != "")
                {
                    var root = JsonSerializer.Deserialize<ModelMainPageRoot>(str);
                    data = root!.Data;
                }

                // Fields are copied in order. If a later section is missing, the exception leaves
                // the earlier fields filled and the rest at their defaults.
                retval.Headline = data.Headlines.Headline.Items;
                retval.HeadlineT = data.Headlines.HeadlineT.Items;
                retval.HeadlineR = data.Headlines.HeadlineR.Items;
                retval.MarketLine = data.Categories.MarketLine.Items;
                retval.LastMinute = data.LastMinutes.Items;
                retval.TopRead = data.TopRead.Items;
                retval.TodayAuthors = data.TodayAuthors.Items;
            }
            catch(Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Ana sayfa haberler okunamadı", "Bağlantı hatası ana sayfa haberler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }
    }
}
