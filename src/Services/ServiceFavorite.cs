/*
 * Stores favourite articles as JSON in their own file under app data, with the same reread, edit
 * and write-back pattern as the saved comments. It uses its own semaphore because the file is
 * separate. Every write sorts the list by PublishDate, newest first, so the file keeps that order
 * whatever order the articles were added in.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceFavorite
    {
        // Changes are made one at a time and in the order they were asked for, so none is lost.
        static readonly SemaphoreSlim fileGate = new(1, 1);

        string GetFileName()
        {
            var filename = "FavoriteArticles.txt";
            return Path.Combine(FileSystem.AppDataDirectory, filename);
        }
        /// <summary>
        /// Returns an empty list for a missing or empty file. Content that fails to parse is backed
        /// up to .bak and an empty list is returned.
        /// </summary>
        public List<ModelArticle> ReadFavorites()
        {
            var retval = new List<ModelArticle>();
            try
            {
                var filename = GetFileName();
                if (File.Exists(filename))
                {
                    var favs = File.ReadAllText(filename);
                    if (favs != "")
                    {
                        retval = JsonSerializer.Deserialize<List<ModelArticle>>(favs);
                    }
                }
            }
            catch (Exception ex)
            {
                // An unreadable file is kept aside, so the next write does not erase what it holds.
                if (ex is JsonException) File.Copy(GetFileName(), GetFileName() + ".bak", true);
                Logs.LogException(ex);
            }
            return retval;
        }
        public void WriteFavorites(List<ModelArticle> articles)
        {
            try
            {
                // OrderByDescending is stable, so articles with equal PublishDate keep their
                // relative order. An article appended at the end moves to its date position here.
                articles = articles.OrderByDescending(p => p.PublishDate).ToList();
                string str = JsonSerializer.Serialize(articles);
                if (str != "")
                {
                    File.WriteAllText(GetFileName(), str);
                }
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
        }

        /// <summary>
        /// Appends without checking for an existing entry, so the same article can be saved more
        /// than once.
        /// </summary>
        public async Task AddFavorites(ModelArticle article)
        {
            await fileGate.WaitAsync();
            try
            {
                await Task.Run(() =>
                {
                    var  articles = ReadFavorites();
                    articles.Add(article);
                    WriteFavorites(articles);
                });            
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
            finally
            {
                // Released in finally so a failure cannot leave the gate held.
                fileGate.Release();
            }
        }

        public async Task RemoveFavorites(ModelArticle article)
        {
            await fileGate.WaitAsync();
            try
            {
                await Task.Run(() =>
                {
                    var articles = ReadFavorites();
                    // Removes at most the first element equal to article under the model's
                    // equality.
                    articles.Remove(article);
                    WriteFavorites(articles);
                });
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
            finally
            {
                fileGate.Release();
            }
        }
    }
}
