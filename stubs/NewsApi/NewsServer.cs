// Stand-in for the news site's API (/api/v6): serves the data file in the JSON the app reads
// (snake_case keys), and does the work the site does: filtering, paging, sorting, counting reads,
// storing comments and votes, and computing the market tops.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace Lornezo.NewsApi;

public class NewsServer
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    static readonly CultureInfo Turkish = new("tr-TR");

    readonly NewsData data;
    readonly DateTime started = DateTime.Now;
    readonly object gate = new();

    public NewsServer(NewsData data)
    {
        this.data = data;
        foreach (var comment in data.Comments)
            comment.CreatedAt = started.AddMinutes(-comment.AgeMinutes);
    }

    /// <summary>Builds the web app; options: --data FILE (default data.json beside the program), --urls.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        string path = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var server = new NewsServer(JsonSerializer.Deserialize<NewsData>(File.ReadAllText(path), Json));
        var app = builder.Build();
        server.Map(app.MapGroup("/api/v6"));
        return app;
    }

    void Map(RouteGroupBuilder api)
    {
        api.MapGet("/categories", () => Wrap(new { items = data.Categories }));
        api.MapGet("/authors", (int? skip, int? take) =>
            Wrap(new { items = Page(data.Authors, skip, take).Select(AuthorItem) }));
        api.MapGet("/today-authors", () => Wrap(new { items = TodayAuthors() }));
        api.MapGet("/posts", (string category_id, string author_id, bool? seo_news) =>
        {
            var posts = data.Posts.Where(p => (category_id == null || p.CategoryId == category_id) && (author_id == null || p.AuthorId == author_id));
            posts = seo_news == true ? posts.OrderByDescending(p => p.Reads) : Newest(posts);
            return Wrap(new { items = posts.Select(Article) });
        });
        api.MapGet("/post/{id}", (string id) =>
        {
            var post = data.Posts.FirstOrDefault(p => p.Id == id);
            if (post == null) return Results.NotFound();
            lock (gate) post.Reads++;
            return Results.Json(new { data = Details(post) }, Json);
        });
        api.MapGet("/last-minute-posts", (int? skip, int? take) =>
            Results.Json(new { items = Page(LastMinute(), skip, take).Select(Article) }, Json));
        api.MapGet("/headlines", (int location) => Wrap(new { items = Headlines(location) }));
        api.MapGet("/homepage", (string category_id) => Wrap(new
        {
            headlines = new
            {
                headline = new { items = Headlines(2) },
                headline_t = new { items = Headlines(3) },
                headline_r = new { items = Headlines(5) }
            },
            categories = new { market_line = new { items = Newest(data.Posts.Where(p => p.CategoryId == category_id)).Select(Article) } },
            last_minutes = new { items = LastMinute().Take(20).Select(Article) },
            top_read = new { items = data.Posts.OrderByDescending(p => p.Reads).Take(10).Select(Article) },
            today_authors = new { items = TodayAuthors() }
        }));
        api.MapGet("/comments", (string post_id, int? skip, int? take, string parent_id) =>
        {
            List<Comment> comments;
            lock (gate) comments = data.Comments.Where(c => c.PostId == post_id && c.ParentId == NullIfEmpty(parent_id)).ToList();
            return Wrap(Page(comments.OrderByDescending(c => c.CreatedAt), skip, take).Select(CommentItem).ToList());
        });
        api.MapPost("/comments", (HttpRequest request) => PostComment(request.Form));
        api.MapPost("/comment-vote", (HttpRequest request) => Vote(request.Form));

        api.MapGet("/foreks/header-data", () => Results.Json(data.Market.Header.Select(q => new
        {
            name = q.Name,
            price = q.Price.ToString("N2", Turkish),
            percent = q.Change.ToString("0.00", Turkish),
            up_down = q.Change < 0 ? "down" : "up"
        }), Json));
        api.MapGet("/foreks/session-stats/", () => Results.Json(new
        {
            increasing = data.Market.Shares.Where(q => q.Change > 0).OrderByDescending(q => q.Change).Select(Stat),
            decreasing = data.Market.Shares.Where(q => q.Change < 0).OrderBy(q => q.Change).Select(Stat),
            most_traded = data.Market.Shares.OrderByDescending(q => q.Volume).Select(Stat)
        }, Json));
        api.MapGet("/foreks/endekses", () => Results.Json(data.Market.Indexes.Select(q => new
        {
            name = q.Name,
            symbol = q.Symbol,
            price = q.Price,
            percent = q.Change,
            highest = q.Highest,
            lowest = q.Lowest,
            time = started.ToString("HH:mm", Turkish)
        }), Json));
        api.MapGet("/foreks/finance-currency", () => Results.Json(new
        {
            spot = data.Market.Spot.Select(Parity),
            grand_bazaar = data.Market.GrandBazaar.Select(Parity),
            parite = data.Market.Parite.Select(Parity),
            tcmb = data.Market.Tcmb.Select(Parity)
        }, Json));
        api.MapGet("/foreks/gold", () => Results.Json(data.Market.Gold.Select(Parity), Json));
        api.MapGet("/foreks/emtia", () => Results.Json(data.Market.Emtia.Select(Parity), Json));
    }

    static IResult Wrap(object payload) => Results.Json(new { data = payload }, Json);

    static string NullIfEmpty(string text) => string.IsNullOrEmpty(text) ? null : text;

    static IEnumerable<T> Page<T>(IEnumerable<T> items, int? skip, int? take) =>
        take.HasValue ? items.Skip(skip ?? 0).Take(take.Value) : items.Skip(skip ?? 0);

    IEnumerable<Post> Newest(IEnumerable<Post> posts) => posts.OrderBy(p => p.AgeMinutes);

    IEnumerable<Post> LastMinute() => Newest(data.Posts.Where(p => p.LastMinute));

    string PublishDate(Post post) => started.AddMinutes(-post.AgeMinutes).ToString("dd MMMM yyyy HH:mm", Turkish);

    object Article(Post post) => new
    {
        id = post.Id,
        title = post.Title,
        summary = post.Summary,
        publish_date = PublishDate(post),
        link = post.Link,
        image_s = post.Image,
        image = post.Image,
        category = data.Categories.FirstOrDefault(c => c.Id == post.CategoryId)
    };

    IEnumerable<object> Headlines(int location) =>
        Newest(data.Posts.Where(p => p.HeadlineLocations.Contains(location))).Select(post => new
        {
            id = post.Id,
            title = post.Title,
            short_title = post.ShortTitle ?? post.Title,
            spot_title = post.SpotTitle,
            image_s = post.Image,
            link = post.Link,
            post_type = post.PostType
        });

    object Details(Post post) => new
    {
        id = post.Id,
        title = post.Title,
        summary = post.Summary,
        details = post.Details,
        publish_date = PublishDate(post),
        link = post.Link,
        image_l = new Image { Url = post.Image },
        author = data.Authors.FirstOrDefault(a => a.Id == post.AuthorId),
        gallery = post.Gallery.Select((item, i) => (item, i)).ToDictionary(x => (x.i + 1).ToString(), x => x.item)
    };

    Post LastColumn(Author author) => Newest(data.Posts.Where(p => p.AuthorId == author.Id)).FirstOrDefault();

    object AuthorItem(Author author)
    {
        var last = LastColumn(author);
        return new
        {
            id = author.Id,
            name = author.Name,
            email = author.Email,
            image = author.Image,
            last_post = last == null ? null : new { id = last.Id, title = last.Title }
        };
    }

    /// <summary>Authors with a column published in the last 24 hours, latest column first.</summary>
    IEnumerable<object> TodayAuthors() =>
        data.Authors.Where(a => LastColumn(a)?.AgeMinutes < 24 * 60)
            .OrderBy(a => LastColumn(a).AgeMinutes)
            .Select(AuthorItem);

    object CommentItem(Comment comment) => new
    {
        id = comment.Id,
        post_id = comment.PostId,
        name = comment.Name,
        comment_text = comment.CommentText,
        created_at = comment.CreatedAt,
        like = comment.Like,
        dislike = comment.Dislike,
        sub_comments = data.Comments.Where(c => c.ParentId == comment.Id).OrderBy(c => c.CreatedAt).Select(CommentItem).ToList()
    };

    IResult PostComment(IFormCollection form)
    {
        string postId = form["post_id"], text = form["comment_text"], parentId = NullIfEmpty(form["parent_id"]);
        if (string.IsNullOrWhiteSpace(text)) return Results.BadRequest();
        lock (gate)
        {
            if (data.Posts.All(p => p.Id != postId)) return Results.NotFound();
            if (parentId != null && data.Comments.All(c => c.Id != parentId)) return Results.NotFound();
            var comment = new Comment
            {
                Id = "c" + (data.Comments.Count + 1) + "-" + Guid.NewGuid().ToString("N")[..6],
                PostId = postId,
                ParentId = parentId,
                Name = form["name"],
                CommentText = text,
                CreatedAt = DateTime.Now
            };
            data.Comments.Add(comment);
            return Results.Json(new { data = CommentItem(comment) }, Json);
        }
    }

    IResult Vote(IFormCollection form)
    {
        if (!int.TryParse(form["value"], out int value) || Math.Abs(value) != 1) return Results.BadRequest();
        lock (gate)
        {
            var comment = data.Comments.FirstOrDefault(c => c.Id == form["comment_id"]);
            if (comment == null) return Results.NotFound();
            switch (form["type"].ToString())
            {
                case "like": comment.Like = Math.Max(0, comment.Like + value); break;
                case "dislike": comment.Dislike = Math.Max(0, comment.Dislike + value); break;
                default: return Results.BadRequest();
            }
            return Results.Json(new { data = new { like = comment.Like, dislike = comment.Dislike } }, Json);
        }
    }

    static object Stat(Quote q) => new { symbol = q.Symbol, price = q.Price, percent = q.Change };

    static object Parity(Quote q) => new { symbol = q.Symbol, bid = q.Bid, ask = q.Ask, percent = q.Change };
}
