/*
 * Tests the merge, cache and storage rules beneath the pages by calling page and service methods
 * directly, often private ones through reflection. Call runs a method on the app's main loop, as
 * the pages do. Each test seeds files or collections with small known lists and checks the exact
 * order that results. Several tests change shared files or Utils.DomainName and restore them in
 * finally, because the app instance is shared.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Json;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Pages;
using Lornezo.Services;

namespace Lornezo.Tests;

/// <summary>The rules the pages rest on, through the app's own pages and services.</summary>
public class RuleTests : AppTest
{
    public RuleTests(AppFixture app) : base(app) { }

    /// <summary>
    /// Invoke looks the method up by name alone, so it serves only names with a single overload.
    /// </summary>
    void Call(object owner, string method, params object[] args) => Phone.Act(() => Invoke(owner, method, args));

    static void Invoke(object owner, string method, params object[] args) =>
        owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(owner, args);

    /// <summary>
    /// A bare article with only an Id is enough for the merge rules below.
    /// </summary>
    static ModelArticle A(string id) => new() { Id = id };

    [Fact]
    public void HomeMerge_PutsNewItemsOnTop_KeepsLength_AndStampsFavourites()
    {
        Go("anasayfa");
        var home = (PageMain)Current;
        // An article listed in the page's readarticles field comes out of Update with IsFavorite
        // set, as B shows below.
        Phone.Loop.Invoke(() => { typeof(PageMain).GetField("readarticles", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(home, new List<ModelArticle> { A("B") }); return true; });
        var shown = new ObservableCollection<ModelArticle>();

        // An empty shown list takes the incoming items as they come: C, D, E.
        Call(home, "Update", new List<ModelArticle> { A("C"), A("D"), A("E") }, shown, 0, 5);
        Assert.Equal(new[] { "C", "D", "E" }, shown.Select(a => a.Id));

        // New items A and B go on top, and the list keeps its length of 3 even though the limit is
        // 20, so D and E drop off the end.
        Call(home, "Update", new List<ModelArticle> { A("A"), A("B"), A("C"), A("D") }, shown, 0, 20);
        Assert.Equal(new[] { "A", "B", "C" }, shown.Select(a => a.Id));
        Assert.Equal(new[] { false, true, false }, shown.Select(a => a.IsFavorite));

        // An empty incoming list leaves the shown list untouched.
        Call(home, "Update", new List<ModelArticle>(), shown, 0, 20);
        Assert.Equal(3, shown.Count);
    }

    [Fact]
    public void HomeSections_ComeFromTheirCacheFilesWhenThePayloadIsMissing()
    {
        Go("anasayfa");
        PageMain home = null;
        // Go("anasayfa") has already written the cache files. A fresh page with no payload and an
        // unreachable server then fills each section from its cache. RemainingList1 has 20 items,
        // against the 25 a live load gives.
        Phone.Act(() => home = new PageMain("Ana Sayfa"));
        try
        {
            Utils.DomainName = "http://127.0.0.1:1";
            Phone.Act(() => { home.MainData = null; home.GetNewsList(); });
            Phone.Loop.Invoke(() =>
            {
                Assert.Equal("n1", home.TopHeadLineList[0].Id);
                Assert.Equal("au-1", home.AuthorList[0].Id);
                Assert.Equal(5, home.FinansHatti.Count);
                Assert.Equal(20, home.RemainingList1.Count);
                Assert.Equal(5, home.TopReadList.Count);
                return true;
            });
        }
        finally
        {
            Utils.DomainName = App.Url;
        }
        // A missing cache file gives null.
        Assert.Null(new ServiceNews().GetArticlesFromCache("yok.json"));
    }

    [Fact]
    public void LastMinute_ShowsTheCacheFirst_ThenPutsTheServersNewPostsOnTop()
    {
        // The cache holds one old article. The server's 20 posts are put above it (21 in all), and
        // the cache is rewritten with them.
        File.WriteAllText(AppFile("lastminute.json"), JsonSerializer.Serialize(new List<ModelArticle> { new() { Id = "eski", Title = "Önbellekten" } }));
        PageNews page = null;
        Phone.Act(() => (page = new PageNews("Son Dakika", "lastminute")).GetLastMinutesList());
        var list = Field<ObservableCollection<ModelArticle>>(page, "NewsList");
        Assert.Equal(21, list.Count);
        Assert.Equal("n1", list[0].Id);
        Assert.Equal("eski", list[20].Id);
        Assert.Contains("\"n1\"", File.ReadAllText(AppFile("lastminute.json")));
    }

    [Fact]
    public void FavouritesFile_KeepsNewestFirst_AndAMissingFileReadsEmpty()
    {
        // The existing favourites file is saved first and written back in finally.
        var service = new ServiceFavorite();
        string path = AppFile("FavoriteArticles.txt");
        string kept = File.Exists(path) ? File.ReadAllText(path) : null;
        try
        {
            File.Delete(path);
            Assert.Empty(service.ReadFavorites());
            service.AddFavorites(new ModelArticle { Id = "x1", PublishDate = "2026-01-01" }).Wait();
            service.AddFavorites(new ModelArticle { Id = "x2", PublishDate = "2026-03-01" }).Wait();
            // Favourites are kept newest publish date first, so x2 comes before x1.
            Assert.Equal(new[] { "x2", "x1" }, service.ReadFavorites().Select(a => a.Id));

            // An unreadable file is copied to the .bak file before the new favourite is written.
            File.WriteAllText(path, "[{\"Id\":\"x0\"");
            service.AddFavorites(new ModelArticle { Id = "x3" }).Wait();
            Assert.Equal("[{\"Id\":\"x0\"", File.ReadAllText(path + ".bak"));
        }
        finally
        {
            if (kept != null) File.WriteAllText(path, kept);
        }
    }

    [Fact]
    public void StoredVotes_MergeIntoComments_OnlyWithinFourMinutes()
    {
        string path = AppFile("FavoriteComments.txt");
        // c4's stored like is one minute old, so it is applied and raises the count to Like + 1.
        // c6's dislike is ten minutes old: its marker still shows, but the count stays at the
        // server's value.
        File.WriteAllText(path, JsonSerializer.Serialize(new List<ModelStoredComment>
        {
            new() { CommentId = "c4", isLike = true, LikeCount = 1, Time = DateTime.Now.AddMinutes(-1) },
            new() { CommentId = "c6", isDislike = true, DislikeCount = 1, Time = DateTime.Now.AddMinutes(-10) }
        }));
        try
        {
            Go("anasayfa");
            TapItem("k1");
            var comments = Field<List<ModelComment>>(Current, "comments");
            var c4 = comments.Single(c => c.Id == "c4");
            var c6 = comments.Single(c => c.Id == "c6");
            Assert.True(c4.IsLike);
            Assert.Equal(c4.Like + 1, c4.LikeCount);
            Assert.True(c6.IsDislike);
            Assert.Equal(c6.Dislike, c6.DislikeCount);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ReadList_OneIdIsAppended_ALongerListRewritesTheFile()
    {
        var service = new ServiceArticle();
        // A single id is appended to the list; a list of two or more rewrites the file. Lines
        // ending in CRLF are read back without their line breaks.
        service.SetReadArticles(new List<string> { "r1", "r2" }, "au-9");
        service.SetReadArticles(new List<string> { "r3" }, "au-9");
        Assert.Equal(new[] { "r1", "r2", "r3" }, service.GetReadArticles("au-9"));
        service.SetReadArticles(new List<string> { "r4", "r5" }, "au-9");
        Assert.Equal(new[] { "r4", "r5" }, service.GetReadArticles("au-9"));
        File.WriteAllText(AppFile("ReadArticles_au-9.txt"), "r6\r\nr7\r\n");
        Assert.Equal(new[] { "r6", "r7" }, service.GetReadArticles("au-9"));
    }

    [Fact]
    public void ShownLists_MergeById_AddingNewAndDroppingGone_ShownAuthorsTakeTheNewData()
    {
        PageAuthors authors = null;
        PageAuthorsDaily daily = null;
        Phone.Act(() => (authors, daily) = (new PageAuthors("Yazarlar"), new PageAuthorsDaily("Günün Yazarları")));
        static List<ModelAuthor> All(params string[] ids) => ids.Select(id => new ModelAuthor { Id = id }).ToList();
        static List<ModelAuthorDaily> Daily(params string[] ids) => ids.Select(id => new ModelAuthorDaily { Id = id }).ToList();

        // A refresh within the first load's delay merges instead of adding every author again.
        var shownAll = Field<ObservableCollection<ModelAuthor>>(authors, "AuthorList");
        // Updating twice with the same list adds no duplicates.
        Phone.Act(() => { Invoke(authors, "Update", All("a", "b")); Invoke(authors, "Update", All("a", "b")); });
        Assert.Equal(new[] { "a", "b" }, shownAll.Select(a => a.Id));
        Call(authors, "Update", All("a", "b", "c"));
        var newest = All("b", "c", "d");
        // b, c, d drops a, adds d, and replaces each shown author with the new object, as
        // Assert.Same shows.
        Call(authors, "Update", newest);
        Assert.Equal(new[] { "b", "c", "d" }, shownAll.Select(a => a.Id));
        Assert.Same(newest[0], shownAll[0]);

        var shown = Field<ObservableCollection<ModelAuthorDaily>>(daily, "AuthorList");
        Phone.Loop.Invoke(() => { shown.Clear(); return true; });
        Call(daily, "Update", Daily("a", "b"));
        Call(daily, "Update", Daily("a", "b", "c"));
        var newestDaily = Daily("b", "c", "d");
        Call(daily, "Update", newestDaily);
        Assert.Equal(new[] { "b", "c", "d" }, shown.Select(a => a.Id));
        Assert.Same(newestDaily[0], shown[0]);

        // Categories are changed on the main thread only, and fewer of them rebuild the list.
        PageNewsAll all = null;
        Phone.Act(() => all = new PageNewsAll("Tüm Haberler"));
        var categories = Field<ObservableCollection<ModelCategory>>(all, "CategoryList");
        Phone.Loop.Invoke(() => { categories.Clear(); return true; });
        var threads = new List<bool>();
        // The handler records which thread raised each change, to show that GetCategories changes
        // the list only on the main thread.
        categories.CollectionChanged += (s, e) => threads.Add(Phone.Loop.IsMainThread);
        Call(all, "GetCategories");
        Assert.Equal(new[] { TestData.MarketLine, "cat-b" }, categories.Select(c => c.Id));
        Assert.Equal(new[] { true, true }, threads);
        // A shorter incoming list rebuilds the collection down to just cat-b.
        Call(all, "Update", new List<ModelCategory> { new() { Id = "cat-b" } }, categories);
        Assert.Equal(new[] { "cat-b" }, categories.Select(c => c.Id));
    }
}
