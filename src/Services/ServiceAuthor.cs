/*
 * Loads author lists from the REST API: all authors, a skip/take page, or the day's authors. It
 * also caches the daily list as JSON in the app data folder. Each API method deserializes the
 * response root and returns its Data.Items. An empty response gives an empty list, and a failure
 * shows an alert and is logged. The cache pair round-trips the same List<ModelAuthorDaily> through
 * JsonSerializer, using a path relative to AppDataDirectory.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Lornezo.Engines;
using Lornezo.Models;

namespace Lornezo.Services;

public class ServiceAuthor
{

    public async Task<List<ModelAuthor>> GetAuthors()
    {
        List<ModelAuthor> retval = new List<ModelAuthor>();

        try
        {
            string str = Utils.RestAPICall("/api/v6/authors");
            if (str != "")
            {
                ModelAuthorRoot? wp = JsonSerializer.Deserialize<ModelAuthorRoot>(str);
                retval = wp.Data.Items;       
            }
        }
        catch (Exception ex)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Yazarlar okunamadı", "Bağlantı hatası yazarlar okunamadı", "Tamam"));
            Logs.LogException(ex);
        }

        return retval;
    }

    /// <summary>
    /// start and end form a half-open range turned into skip and take: start 20 and end 40 requests
    /// skip=20&amp;take=20. If end is below start, the negative take is sent as it is.
    /// </summary>
    public async Task<List<ModelAuthor>> GetAuthors(int start,int end)
    {
        List<ModelAuthor> retval = new List<ModelAuthor>();


        try
        {
            string str = Utils.RestAPICall("/api/v6/authors?skip="+start.ToString()+"&take="+(end-start).ToString());
            if (str != "")
            {
                ModelAuthorRoot? wp = JsonSerializer.Deserialize<ModelAuthorRoot>(str);
                retval = wp.Data.Items;

            }
        }
        catch (Exception ex)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Yazarlar okunamadı", "Bağlantı hatası yazarlar okunamadı", "Tamam"));
            Logs.LogException(ex);
        }

        return retval;
    }

    /// <summary>
    /// Returns null, not an empty list, when the file is missing or its JSON fails to parse; the
    /// alert is queued to the main thread without waiting for it.
    /// </summary>
    public List<ModelAuthorDaily> GetAuthorsDailyFromCache(string path)
    {
  
        List<ModelAuthorDaily> retval = null;
        path = Path.Combine(FileSystem.AppDataDirectory, path);

        try
        {
            string str = File.ReadAllText(path);
            retval = JsonSerializer.Deserialize<List<ModelAuthorDaily>>(str);
        }
        catch (Exception ex)
        {
            MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Günün yazarları cache üzerinden okunamadı", "Haberler okunamadı", "Tamam"));
         
        }

        return retval;
    }
    
    /// <summary>
    /// Overwrites any earlier file at the path. Returns true on success, and false after queuing an
    /// alert if serializing or writing fails.
    /// </summary>
    public bool WriteAuthorsDailyToCache(List<ModelAuthorDaily> news, string path)
    {
        try
        {
            path = Path.Combine(FileSystem.AppDataDirectory, path);
            string str = JsonSerializer.Serialize(news);
            File.WriteAllText(path, str);      
            return true;
        }
        catch (Exception ex)
        {
            MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Günün yazarları cache'e yazılmadı", "Haberler okunamadı", "Tamam"));

            return false;
        }
    }

    /// <summary>
    /// Same pattern as GetAuthors, against the today-authors endpoint with its own root model. The
    /// result is what WriteAuthorsDailyToCache stores.
    /// </summary>
    public async Task<List<ModelAuthorDaily>> GetAuthorsDaily()
    {
        List<ModelAuthorDaily> retval = new List<ModelAuthorDaily>();

        try
        {
            string str = Utils.RestAPICall("/api/v6/today-authors");
            if (str != "")
            {
                ModelAuthorRootDaily? wp = JsonSerializer.Deserialize<ModelAuthorRootDaily>(str);
                retval = wp.Data.Items;
            }
        }
        catch (Exception ex)
        {

            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Yazarlar okunamadı", "Bağlantı hatası yazarlar okunamadı", "Tamam"));

            Logs.LogException(ex);
        }

        return retval;
    }
}
