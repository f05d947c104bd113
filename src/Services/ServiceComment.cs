/*
 * Reads comments for a post from the REST API, posts new comments, and sends like and dislike
 * votes on comments. GetComments fetches one page of top-level comments through Utils.RestAPICall
 * and deserializes the wrapped response. It then copies the raw vote totals into the count
 * properties for each comment and its direct replies. The four vote methods fix the type and value
 * and pass them to PostCommentVote. PostCommentVote and PostComment each build their own
 * RestClient against Utils.DomainName on every call. Failures are logged or shown in an alert on
 * the main thread, and each method returns an empty or false result instead of throwing.
 */
using Lornezo.Engines;
using Lornezo.Models;
using RestSharp;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;

namespace Lornezo.Services
{
    public class ServiceComment
    {
        /// <summary>
        /// start and end are item positions, not a page number: start 20 and end 40 send skip=20
        /// and take=20. parent_id is sent with no value.
        /// </summary>
        public async Task<List<ModelComment>> GetComments(string postid, int start, int end)
        {
            var retval = new List<ModelComment>();
            try
            {
                string str = Utils.RestAPICall($"/api/v6/comments?post_id={postid}&skip={start}&take={end - start}&parent_id=");
                // An empty response string keeps the empty list, so the loop below does nothing
                // and the caller gets no comments.
                if (str != "")
                {
                    var root = JsonSerializer.Deserialize<ModelCommentRoot>(str);
                    retval = root!.Data;
                }

                // Copies Like and Dislike into LikeCount and DislikeCount on each comment and on
                // one level of replies; replies nested deeper are not touched.
                foreach (var item in retval)
                {
                    item.LikeCount = item.Like;
                    item.DislikeCount = item.Dislike;
                    if (item.SubComments.Count > 0)
                    {
                        foreach (var item2 in item.SubComments)
                        {
                            item2.LikeCount = item2.Like;
                            item2.DislikeCount = item2.Dislike;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returns whatever retval held when the exception was thrown. That is an empty
                // list if the call or parsing failed, or the deserialized list with only some
                // counts copied if the loop failed.
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Yorumlar okunamadı", "Bağlantı hatası yorumlar okunamadı", "Tamam"));
                Logs.LogException(ex);
            }
            return retval;
        }

        /// <summary>
        /// Sends a +1 like vote. The Task from PostCommentVote is not awaited, so its bool result
        /// does not reach the caller.
        /// </summary>
        public void PostVoteLikeUp(string commentId)
        {
            try
            {
                PostCommentVote(commentId, "like", "1");
            }
            catch (Exception e)
            {
                Logs.LogException(e);
            }
        }
        /// <summary>
        /// Sends a -1 on the like type through the same unawaited call.
        /// </summary>
        public void PostVoteLikeDown(string commentId)
        {
            try
            {
                PostCommentVote(commentId, "like", "-1");
            }
            catch (Exception e)
            {
                Logs.LogException(e);
            }
        }
        /// <summary>
        /// Sends a +1 dislike vote.
        /// </summary>
        public void PostVoteDislikeUp(string commentId)
        {
            try
            {
                PostCommentVote(commentId, "dislike", "1");
            }
            catch (Exception e)
            {
                Logs.LogException(e);
            }
        }
        /// <summary>
        /// Sends a -1 on the dislike type.
        /// </summary>
        public void PostVoteDislikeDown(string commentId)
        {
            try
            {
                PostCommentVote(commentId, "dislike", "-1");
            }
            catch (Exception e)
            {
                Logs.LogException(e);
            }
        }

        /// <summary>
        /// type is "like" or "dislike" and value is the string "1" or "-1" as passed by the
        /// wrappers. Returns true only when RestSharp reports a successful response. A non-success
        /// status is logged with its error message and returns false without an alert. A thrown
        /// exception also shows an alert.
        /// </summary>
        public async Task<bool> PostCommentVote(string commentId, string type, string value)
        {
            try
            {
                using var client = new RestClient($"{Utils.DomainName}/api/v6/comment-vote");
                var request = new RestRequest
                {
                    Method = Method.Post,
                    RequestFormat = DataFormat.Json
                };

                request.AddParameter("comment_id", commentId);
                request.AddParameter("type", type);
                request.AddParameter("value", value);

                // Execute runs synchronously, so the only await in this method is in the catch.
                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return true;
                }
                else
                {
                    Logs.LogException("PostCommentVote", new Exception(response.ErrorMessage));
                    return false;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Yorumlara beğeni gönderilemedi", "Bağlantı hatası yorumlara beğeni gönderilemedi", "Tamam"));
                Logs.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends post_id, name, comment_text and parent_id as given. A non-success response returns
        /// false with no log entry or alert, while an exception shows an alert, is logged and
        /// returns false.
        /// </summary>
        public async Task<bool> PostComment(string postId, string name, string comment, string parentId)
        {
            try
            {
                using var client = new RestClient($"{Utils.DomainName}/api/v6/comments");
                var request = new RestRequest
                {
                    Method = Method.Post,
                    RequestFormat = DataFormat.Json
                };

                request.AddParameter("post_id", postId);
                request.AddParameter("name", name);
                request.AddParameter("comment_text", comment);
                request.AddParameter("parent_id", parentId);

                var response = client.Execute(request);
                if (response.IsSuccessful)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.DisplayAlert("Habere yorum gönderilemedi", "Bağlantı hatası habere yorum gönderilemedi", "Tamam"));
                Logs.LogException(ex);
                return false;
            }
        }
    }
}
