/*
 * Builds the fixed NewsData the tests check against: 25 last-minute stories, one post of each
 * other type, three columns, comments with replies and market quotes. Ages are in minutes, and
 * headline locations decide which home section a post appears in, so the tests' expected orders
 * follow from the numbers here.
 */
using Lornezo.NewsApi;

namespace Lornezo.Tests;

/// <summary>The tests' own news: 25 last-minute stories, one post of each type, columns,
/// comments with replies, and market quotes.</summary>
public static class TestData
{
    /// <summary>
    /// The id of the finance category; tests also use it to tap that category.
    /// </summary>
    public const string MarketLine = "63cfd4c0098a41671a443235";

    public static NewsData Make()
    {
        var data = new NewsData
        {
            Categories = { new Category { Id = MarketLine, Name = "Finans" }, new Category { Id = "cat-b", Name = "Ekonomi" } },
            Authors =
            {
                new Author { Id = "au-1", Name = "Selin Aydın", Email = "selin@test.example", Image = new NewsApi.Image { Url = "https://cdn.test/au-1.jpg" } },
                new Author { Id = "au-2", Name = "Kerem Doğan", Email = "kerem@test.example", Image = new NewsApi.Image { Url = "https://cdn.test/au-2.jpg" } }
            }
        };
        // n1–n25 are aged i×10 minutes with 100-i reads, so n1 is both the newest and the most
        // read. Only n1–n8 fall in MarketLine.
        for (int i = 1; i <= 25; i++)
            data.Posts.Add(Post("n" + i, "Haber", i <= 8 ? MarketLine : "cat-b", i * 10, 100 - i, lastMinute: true));
        // Headline locations: n1 at 2, n2 and n3 at 3, n4 and n5 at 5.
        data.Posts[0].HeadlineLocations = new() { 2 };
        data.Posts[1].HeadlineLocations = new() { 3 };
        data.Posts[2].HeadlineLocations = new() { 3 };
        data.Posts[3].HeadlineLocations = new() { 5 };
        data.Posts[4].HeadlineLocations = new() { 5 };
        data.Posts.Add(Post("g1", "Galeri", "cat-b", 30, 5, location: 2));
        data.Posts[^1].Gallery = new() { new GalleryItem { Url = "https://cdn.test/g1.jpg", SummaryHtml = "<p>Birinci &amp; kare</p>" }, new GalleryItem { Url = "https://cdn.test/g2.jpg", SummaryHtml = "<p>İkinci kare</p>" } };
        data.Posts.Add(Post("k1", "Köşe yazısı", "cat-b", 60, 5, location: 2, author: "au-1"));
        // k2 and k3 are three and five days old (1440 minutes a day), so only k1 counts as today's
        // column.
        data.Posts.Add(Post("k2", "Köşe yazısı", "cat-b", 3 * 1440, 5, author: "au-1"));
        data.Posts.Add(Post("k3", "Köşe yazısı", "cat-b", 5 * 1440, 5, author: "au-2"));
        // a1, y1 and i1 carry outside links, which is why they open in the browser.
        data.Posts.Add(Post("a1", "Advertorial", "cat-b", 40, 5, location: 3, link: "https://brand.test/ilan"));
        data.Posts.Add(Post("y1", "Youtube", "cat-b", 48, 5, location: 5, link: "https://www.youtube.com/watch?v=t1"));
        data.Posts.Add(Post("i1", "Haber", "cat-b", 45, 5, location: 5, link: "https://www.instagram.com/p/t1"));

        // The arguments are id, post, parent, age, like and dislike; c2 and c5 are replies to c1
        // and c4.
        data.Comments.Add(Comment("c1", "n1", null, 30, 4, 1));
        data.Comments.Add(Comment("c2", "n1", "c1", 20, 2, 0));
        data.Comments.Add(Comment("c3", "n1", null, 10, 1, 2));
        data.Comments.Add(Comment("c4", "k1", null, 30, 7, 0));
        data.Comments.Add(Comment("c5", "k1", "c4", 20, 3, 1));
        data.Comments.Add(Comment("c6", "k1", null, 10, 2, 3));

        data.Market.Header = new() { new Quote { Name = "BIST 100", Price = 9845.3, Change = 1.25 }, new Quote { Name = "DOLAR", Price = 34.5, Change = -0.2 } };
        // Change is i for i ≤ 7 and -(i-7) after that, giving 7 risers and 5 fallers; volume is
        // 1000×i.
        for (int i = 1; i <= 12; i++)
            data.Market.Shares.Add(new Quote { Symbol = "HIS" + i, Price = 10 * i, Change = i <= 7 ? i : -(i - 7), Volume = 1000 * i });
        data.Market.Indexes = new() { new Quote { Name = "BIST 100", Symbol = "XU100", Price = 9845.3, Change = 1.25, Highest = 9870, Lowest = 9700 } };
        data.Market.Spot = new() { new Quote { Symbol = "USD/TRY", Bid = 34.5, Ask = 34.6, Change = -0.2 } };
        data.Market.GrandBazaar = new() { new Quote { Symbol = "EUR", Bid = 37.8, Ask = 38, Change = 0.3 } };
        data.Market.Parite = new() { new Quote { Symbol = "EUR/USD", Bid = 1.098, Ask = 1.099, Change = 0.4 } };
        data.Market.Tcmb = new() { new Quote { Symbol = "GBP", Bid = 43.8, Ask = 43.9, Change = 0.1 } };
        data.Market.Gold = new() { new Quote { Symbol = "Gram Altın", Bid = 2948, Ask = 2952, Change = -0.65 } };
        data.Market.Emtia = new() { new Quote { Symbol = "Brent", Bid = 78.2, Ask = 78.3, Change = 1.3 } };
        return data;
    }

    /// <summary>
    /// Every text is built from the id, such as "Başlık n1" for the title. The link defaults to
    /// news.test plus the id, and HeadlineLocations stays empty unless a location is given.
    /// </summary>
    static Post Post(string id, string type, string category, int age, int reads, bool lastMinute = false, int? location = null, string author = null, string link = null) => new()
    {
        Id = id,
        Title = "Başlık " + id,
        SpotTitle = type,
        Summary = "Özet " + id,
        Details = "<p>Gövde " + id + "</p>",
        PostType = type,
        CategoryId = category,
        AuthorId = author,
        Link = link ?? "https://news.test/" + id,
        Image = "https://cdn.test/" + id + ".jpg",
        AgeMinutes = age,
        Reads = reads,
        LastMinute = lastMinute,
        HeadlineLocations = location.HasValue ? new() { location.Value } : new()
    };

    /// <summary>
    /// Comment text is "Yorum" plus the id, which is what the screens are searched for.
    /// </summary>
    static Comment Comment(string id, string post, string parent, int age, int like, int dislike) => new()
    {
        Id = id, PostId = post, ParentId = parent, Name = "Okur " + id, CommentText = "Yorum " + id, AgeMinutes = age, Like = like, Dislike = dislike
    };
}
