// Stand-in for the news site's API: the shapes of its data file and of what it stores.
namespace Lornezo.NewsApi;

public class NewsData
{
    public List<Category> Categories { get; set; } = new();
    public List<Author> Authors { get; set; } = new();
    public List<Post> Posts { get; set; } = new();
    public List<Comment> Comments { get; set; } = new();
    public Market Market { get; set; } = new();
}

public class Category
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class Image
{
    public string Url { get; set; }
}

public class Author
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public Image Image { get; set; }
}

public class GalleryItem
{
    public string Url { get; set; }
    public string SummaryHtml { get; set; }
}

/// <summary>A post; its publish date is the server's start time less AgeMinutes.</summary>
public class Post
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string ShortTitle { get; set; }
    public string SpotTitle { get; set; }
    public string Summary { get; set; }
    public string Details { get; set; }
    public string PostType { get; set; }
    public string CategoryId { get; set; }
    public string AuthorId { get; set; }
    public string Link { get; set; }
    public string Image { get; set; }
    public int AgeMinutes { get; set; }
    public int Reads { get; set; }
    public bool LastMinute { get; set; }
    public List<int> HeadlineLocations { get; set; } = new();
    public List<GalleryItem> Gallery { get; set; } = new();
}

public class Comment
{
    public string Id { get; set; }
    public string PostId { get; set; }
    public string ParentId { get; set; }
    public string Name { get; set; }
    public string CommentText { get; set; }
    public int AgeMinutes { get; set; }
    public DateTime CreatedAt { get; set; }
    public int Like { get; set; }
    public int Dislike { get; set; }
}

public class Quote
{
    public string Name { get; set; }
    public string Symbol { get; set; }
    public double Price { get; set; }
    public double Bid { get; set; }
    public double Ask { get; set; }
    public double Change { get; set; }
    public double Highest { get; set; }
    public double Lowest { get; set; }
    public long Volume { get; set; }
}

public class Market
{
    public List<Quote> Header { get; set; } = new();
    public List<Quote> Shares { get; set; } = new();
    public List<Quote> Indexes { get; set; } = new();
    public List<Quote> Spot { get; set; } = new();
    public List<Quote> GrandBazaar { get; set; } = new();
    public List<Quote> Parite { get; set; } = new();
    public List<Quote> Tcmb { get; set; } = new();
    public List<Quote> Gold { get; set; } = new();
    public List<Quote> Emtia { get; set; } = new();
}
