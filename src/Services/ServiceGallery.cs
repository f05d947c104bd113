/*
 * Fetches a post by id as a gallery model and copies the values of its Gallery collection into the
 * Gallery2 list. An empty response or any failure returns a new ModelGallery, and a failure also
 * shows an alert and is logged.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceGallery
    {
        public async Task<ModelGallery> GetArticleDetailsById(string id)
        {
            var retval = new ModelGallery();
            try
            {
                var str = Utils.RestAPICall($"/api/v6/post/{id}");
                if (str != "")
                {
                    var node = JsonSerializer.Deserialize<ModelGalleryRoot>(str);
                    retval = node!.Data;
                    // Gallery2 is set only when Gallery has entries, so an empty gallery keeps
                    // ModelGallery's default. The values are copied in the collection's
                    // enumeration order.
                    if (retval.Gallery.Count > 0)
                    {
                        retval.Gallery2 = retval.Gallery.Values.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Galeriler okunamadı", "Bağlantı hatası galeriler okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }
    }
}
