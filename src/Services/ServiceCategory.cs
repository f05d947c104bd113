/*
 * Loads the category list from the REST API, deserializing the response root and returning its
 * Data.Items.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;


namespace Lornezo.Services;

public class ServiceCategory
{
    /// <summary>
    /// An empty response yields an empty list. On any exception, an alert is shown on the main
    /// thread, the error is logged, and the empty list is returned.
    /// </summary>
    public async Task<List<ModelCategory>> GetCategories()
    {
        List<ModelCategory> retval = new List<ModelCategory>();


        try
        {
            string str = Utils.RestAPICall("/api/v6/categories");
            if (str != "")
            {
                ModelCategoryRoot? wp = JsonSerializer.Deserialize<ModelCategoryRoot>(str);
                retval = wp.Data.Items;
            }
        }
        catch (Exception ex)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Kategoriler okunamadı", "Bağlantı hatası makaleler okunamadı", "Tamam"));
            Logs.LogException(ex);
        }

        return retval;
    }
}
