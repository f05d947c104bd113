using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornezo.Models;

/// <summary>
/// A reply to a comment. Like and Dislike are the server's totals; LikeCount and DislikeCount
/// are what the page shows and changes. The pages set isLike straight before binding and IsLike
/// after it.
/// </summary>
public partial class ModelSubComment : ObservableObject
{
    [JsonPropertyName("id")] public string Id { get; set; }
    [JsonPropertyName("post_id")] public string PostId { get; set; }
    [JsonPropertyName("name")] public string Name { get; set; }
    [JsonPropertyName("comment_text")] public string CommentText { get; set; }
    [JsonPropertyName("created_at")] public DateTime CreatedAt { get; set; }
    [JsonPropertyName("like")] public int Like { get; set; }
    [JsonPropertyName("dislike")] public int Dislike { get; set; }

    [ObservableProperty] public bool isLike;
    [ObservableProperty] bool isDislike;
    [ObservableProperty] int likeCount;
    [ObservableProperty] int dislikeCount;
}

public partial class ModelComment : ModelSubComment
{
    [JsonPropertyName("sub_comments")] public List<ModelSubComment> SubComments { get; set; } = new();

    public int SubCommentCount => SubComments.Count;
}

public class ModelCommentRoot
{
    [JsonPropertyName("data")] public List<ModelComment> Data { get; set; } = new();
}

/// <summary>
/// A vote kept on this device (FavoriteComments.txt): the change one tap made and when.
/// </summary>
public class ModelStoredComment
{
    public string CommentId { get; set; }
    public bool isLike { get; set; }
    public bool isDislike { get; set; }
    public int LikeCount { get; set; }
    public int DislikeCount { get; set; }
    public DateTime Time { get; set; }
}
