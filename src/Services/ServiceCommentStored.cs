/*
 * Keeps a list of saved comments as JSON in one file under the app data directory. Each add or
 * remove first takes the class-wide semaphore. On a thread-pool thread it then rereads the whole
 * file, edits the list and writes it back, so changes from any instance are applied one after
 * another. ReadFavorites and WriteFavorites catch and log their own errors. IsInFavorites searches
 * a list the caller already holds and does not touch the file.
 */
using Lornezo.Engines;
using Lornezo.Models;
using System.Text.Json;

namespace Lornezo.Services
{
    public class ServiceCommentStored
    {
        // Changes are made one at a time and in the order they were asked for, so none is lost.
        static readonly SemaphoreSlim fileGate = new(1, 1);

        /// <summary>
        /// Reads and writes both use this path, so changing the name would leave an existing file
        /// unread.
        /// </summary>
        string GetFileName()
        {
            var filename = "FavoriteComments.txt";
            return Path.Combine(FileSystem.AppDataDirectory, filename);
        }
        /// <summary>
        /// Returns an empty list when the file is missing or empty. A file that fails to parse is
        /// copied to a .bak beside it and an empty list is returned, so the next write replaces the
        /// file with only the new change.
        /// </summary>
        public List<ModelStoredComment> ReadFavorites()
        {
            var retval = new List<ModelStoredComment>();
            try
            {
                var filename = GetFileName();
                if (File.Exists(filename))
                {
                    var favs = File.ReadAllText(filename);
                    if (favs != "")
                    {
                        retval = JsonSerializer.Deserialize<List<ModelStoredComment>>(favs);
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
        /// <summary>
        /// Replaces the file's whole contents with the serialized list, kept in the order given.
        /// </summary>
        public void WriteFavorites(List<ModelStoredComment> articles)
        {
            try
            {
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
        /// Returns the first entry whose CommentId equals articleid under ordinal string
        /// comparison. Returns null when the list is null or holds no match.
        /// </summary>
        public ModelStoredComment IsInFavorites(List<ModelStoredComment> readarticles, string articleid)
        {
            if (readarticles == null) return null;
            foreach (ModelStoredComment storedArticle in readarticles)
            {
                if (storedArticle.CommentId == articleid)
                {
                    return storedArticle;
                }
            }
            return null;
        }

        /// <summary>
        /// Every change rereads the whole file, edits the list and writes it back, one change at a
        /// time.
        /// </summary>
        public async Task AddFavorites(ModelStoredComment article)
        {
            await fileGate.WaitAsync();
            try
            {
                // Task.Run moves the file I/O off the caller's thread while the semaphore stays
                // held until it finishes. No duplicate check is made, so adding the same comment
                // twice stores it twice.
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
                // Release is in finally so a failure cannot leave the gate held and block every
                // later change.
                fileGate.Release();
            }
        }

        public async Task RemoveFavorites(ModelStoredComment article)
        {
            await fileGate.WaitAsync();
            try
            {
                await Task.Run(() =>
                {
                    var articles = ReadFavorites();
                    // List.Remove drops at most one element: the first one that the model's Equals
                    // treats as equal to article, in a list freshly read from the file.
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

        /// <summary>
        /// Removes every entry with this CommentId, so duplicates left by repeated adds all go at
        /// once.
        /// </summary>
        public async Task RemoveFavorites(string CommentId)
        {
            await fileGate.WaitAsync();
            try
            {
                await Task.Run(() =>
                {
                    var articles = ReadFavorites();
                    articles.RemoveAll(comment => comment.CommentId == CommentId);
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
