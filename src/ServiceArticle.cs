/*
 * Fetches an author's articles from the REST API and keeps, per author, a local text file of
 * article ids marked as read. GetFileName maps an author id to that file in the app data folder.
 * SetReadArticles writes that file one id per line, and GetReadArticles splits it back into a
 * list. Failures are logged rather than thrown.
 */
namespace Lornezo;

using Lornezo.Engines;
using Lornezo.Models;
using System.Reflection;
using System.Text.Json;

public class ServiceArticle
{
    /// <summary>
    /// Example: author id 42 maps to ReadArticles_42.txt under FileSystem.AppDataDirectory, so each
    /// author has a separate read list.
    /// </summary>
    private string GetFileName(string authorid)
    {
        string fileName = "ReadArticles_" + authorid + ".txt";
        return Path.Combine(FileSystem.AppDataDirectory, fileName);
    }

    /// <summary>
    /// An empty response leaves the list empty. Any exception, from the call or the JSON parse,
    /// shows a connection-error alert on the main thread, is logged, and still returns the empty
    /// list.
    /// </summary>
    public async Task<List<ModelArticle>> GetArticles(string authorid)
    {
        List<ModelArticle> retval = new List<ModelArticle>();


        try
        {
            string str = Utils.RestAPICall("/api/v6/posts?author_id=" + authorid);
            if (str != "")
            {
                ModelArticleRoot? wp = JsonSerializer.Deserialize<ModelArticleRoot>(str);
                retval = wp.Data.Items;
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
    /// A single id is appended to the existing file, while any other count rewrites the file with
    /// exactly the given ids. So an empty list truncates the file and a null list leaves it
    /// untouched.
    /// </summary>
    public void SetReadArticles(List<String> idlist,string authorid)
    {
        try
        {
            string fileName = GetFileName(authorid);

            if (idlist != null)
            {
                StreamWriter sw;
                if (idlist.Count == 1)
                {
                    sw = new StreamWriter(fileName, true);
                }
                else
                {
                    sw = new StreamWriter(fileName);
                }

                foreach (string id in idlist)
                {
                    sw.WriteLine(id);
                }

                sw.Close();
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public List<String> GetReadArticles(string authorid)
    {
        List<String> retval = new List<String>();
        try
        {
            string fileName = GetFileName(authorid);

            // A missing file means nothing has been marked read for that author and yields an
            // empty list.
            if (File.Exists(fileName))
            {
                string readtext = File.ReadAllText(fileName);
                // WriteLine ends each id with a newline; empty entries and a '\r' of "\r\n"
                // newlines are dropped, so only the ids come back.
                string[] linetext = readtext.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (string line in linetext)
                {
                    retval.Add(line);
                }
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
        }
        return retval;
    }
}
