/*
 * Checks the news side of the app the way a user would: start page and menu, the rate ticker, the
 * bottom bar, the home sections and their cache files, and opening by post type. It also covers
 * favourites, the details page with comments, the category lists, and behaviour when the server
 * fails. Launcher, browser and share actions appear as text lines on the rendered screen, so they
 * are asserted as strings. Page state that the screen does not show is read on the app's main loop
 * through Phone.Loop.Invoke, and private fields are reached by reflection. Because the app and its
 * files are shared across tests, some expectations are built from the state found at the start.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Pages;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Http;

namespace Lornezo.Tests;

/// <summary>The news pages, each used as a user uses it: typed touches on the text screen.</summary>
public class NewsTests : AppTest
{
    public NewsTests(AppFixture app) : base(app) { }

    [Fact]
    public void Start_OpensHomeFirst_MenuHasElevenEntries_FooterOpensLinks()
    {
        // The menu must list all eleven routes, each followed by ": ".
        Assert.IsType<PageMain>(App.StartPage);
        string menu = Run("menu");
        foreach (var route in new[] { "anasayfa", "dunyam", "piyasalar", "sondakika", "yazarlar", "gununyazarlari", "tumhaberler", "kunyeweb", "kunyepaper", "yasaluyari", "ayarlar" })
            Assert.Contains(route + ": ", menu);
        // Footer links are not navigated inside the app; their URLs are handed to the launcher.
        Assert.Contains("LAUNCHER opens https://www.tiktok.com/", Run("tap 1"));
        Run("menu");
        Assert.Contains("LAUNCHER opens https://abone.lornezo.example/", Run("tap 6"));
    }

    [Fact]
    public void Ticker_ShowsRatesWithUpDown_OnMainPages_AndOpensMarkets()
    {
        // DOLAR's header change is -0.2, so it gets the down icon; BIST 100's +1.25 gets the up
        // icon.
        Assert.Contains("(down.png)  DOLAR", Go("sondakika"));
        string home = Go("anasayfa");
        Assert.Contains("(up.png)  BIST 100", home);

        // Shown again, the page's ticker still takes its periodic refresh, which rewrites a changed rate.
        var page = (PageLayoutMain)Current;
        // hLayout is the ticker row, and its first label holds the BIST 100 rate. The label is
        // overwritten with a stale value, then GetStocks(true) is run as a periodic refresh would
        // run it. The server's rate has to come back.
        var ticker = (HorizontalStackLayout)typeof(PageLayoutMain).GetField("hLayout", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page);
        var rate = Phone.Loop.Invoke(() => ticker.Children.OfType<Label>().First());
        string fresh = Phone.Loop.Invoke(() => rate.Text);
        Phone.Act(() => { rate.Text = "BIST 100\n1\n(0%)"; typeof(PageLayoutMain).GetMethod("GetStocks", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(page, new object[] { true }); });
        Assert.Equal(fresh, Phone.Loop.Invoke(() => rate.Text));
        // Tapping the ticker opens the markets page.
        Run("tap 1");
        Assert.IsType<PageMarkets>(Current);
    }

    [Fact]
    public void BottomBar_EachButtonSwitchesRoute()
    {
        Go("anasayfa");
        // The last entry returns to the home page, so the loop leaves the app where it began.
        foreach (var (image, page) in new[] { ("d_menu", typeof(PageNewsAll)), ("d_sondakika3", typeof(PageNews)), ("d_piyasalar3", typeof(PageMarkets)),
                     ("d_yazarlar3", typeof(PageAuthorsDaily)), ("d_dunyam3", typeof(PageMyWorld)), ("d_anasayfa", typeof(PageMain)) })
        {
            TapButton(image);
            Assert.IsType(page, Current);
        }
    }

    [Fact]
    public void Home_FillsEverySectionFromThePayload_AndCachesIt()
    {
        Go("anasayfa");
        var home = (PageMain)Current;
        Phone.Loop.Invoke(() =>
        {
            // Headline lists follow TestData's headline locations, each ordered by age. Location 2
            // holds n1, g1 and k1, aged 10, 30 and 60 minutes. The finance line takes the first
            // five of the eight stories in the MarketLine category.
            Assert.Equal(new[] { "n1", "g1", "k1" }, home.TopHeadLineList.Select(h => h.Id));
            Assert.Equal(new[] { "au-1" }, home.AuthorList.Select(a => a.Id));
            Assert.Equal(new[] { "n2", "n3", "a1", "n4", "i1", "y1" }, home.SideHeadLineList.Select(h => h.Id));
            Assert.Equal(new[] { "n1", "n2", "n3", "n4", "n5" }, home.FinansHatti.Select(a => a.Id));
            // 20 from the payload, then the rest of the 25 from last-minute-posts?skip=20.
            Assert.Equal(Enumerable.Range(1, 25).Select(i => "n" + i), home.RemainingList1.Take(25).Select(a => a.Id));
            Assert.Equal(5, home.TopReadList.Count);
            return true;
        });
        // Every home section writes its own cache file, which RuleTests later reads when the
        // server is unreachable.
        foreach (var cache in new[] { "headline.json", "headlinet.json", "headliner.json", "finance.json", "lastminute.json", "topread.json", "dailywriters.json" })
            Assert.True(File.Exists(AppFile(cache)), cache);
        Assert.Contains("\"n1\"", File.ReadAllText(AppFile("headline.json")));
        Assert.Contains("Başlık n1", Run("refresh"));
    }

    [Fact]
    public void Headline_OpensByPostType()
    {
        Go("anasayfa");
        // Post type picks the page: news, column or gallery. Advertorial, video and i1, which is
        // typed as news but has an outside link, open in the browser and leave the home page
        // showing.
        foreach (var (id, page) in new[] { ("n1", typeof(PageNewsDetails)), ("k1", typeof(PageArticleDetails)), ("g1", typeof(PageGalleryDetails)) })
        {
            TapItem(id);
            Assert.IsType(page, Current);
            Run("back");
        }
        Assert.Contains("BROWSER opens https://brand.test/ilan", TapItem("a1"));
        Assert.Contains("BROWSER opens https://www.youtube.com/watch?v=t1", TapItem("y1"));
        Assert.Contains("BROWSER opens https://www.instagram.com/p/t1", TapItem("i1"));
        Assert.IsType<PageMain>(Current);
    }

    [Fact]
    public void HomeList_FavouriteTogglesIconAndFile_ShareSendsLink()
    {
        Go("anasayfa");
        // The favourite flag may already be set by an earlier test, so the expectations are built
        // from the value found first.
        var item = Phone.Loop.Invoke(() => ((PageMain)Current).RemainingList1.First(a => a.Id == "n7"));
        bool before = item.IsFavorite;
        string screen = TapButton("d_favorite", "n7");
        Assert.Equal(!before, item.IsFavorite);
        Assert.Equal(!before, File.ReadAllText(AppFile("FavoriteArticles.txt")).Contains("\"n7\""));
        Assert.Contains(before ? "(d_favorite.png)" : "(d_favoriteblack.png)", screen);
        Assert.Contains("SHARE \"Haber Paylaş\": https://news.test/n7", TapButton("d_share", "n7"));
    }

    [Fact]
    public void Favourites_ListOpenAndRemove_NoticeWhenNone()
    {
        Go("anasayfa");
        // n9 is made a favourite first, so it appears on the favourites page whatever its earlier
        // state.
        if (!Phone.Loop.Invoke(() => ((PageMain)Current).RemainingList1.First(a => a.Id == "n9").IsFavorite))
            TapButton("d_favorite", "n9");
        string screen = Go("dunyam");
        Assert.Contains("Başlık n9", screen);
        Assert.DoesNotContain("Size özel bir Dünya", screen);

        TapItem("n9");
        Assert.IsType<PageNewsDetails>(Current);
        Run("back");

        // Removing from the list also takes n9 out of FavoriteArticles.txt. The loop clears any
        // remaining favourites until the empty-list notice appears.
        screen = TapButton("d_favoriteblack", "n9");
        Assert.DoesNotContain("Başlık n9", screen);
        Assert.DoesNotContain("\"n9\"", File.ReadAllText(AppFile("FavoriteArticles.txt")));
        while (Phone.Screen.Touchables.Any(v => v is ImageButton { Source: FileImageSource { File: "d_favoriteblack.png" } }))
            screen = TapButton("d_favoriteblack");
        Assert.Contains("Size özel bir Dünya", screen);

        // The last favourite taken back on its details page leaves the list on return.
        File.WriteAllText(AppFile("FavoriteArticles.txt"), "[{\"id\":\"n9\",\"title\":\"Başlık n9\",\"IsFavorite\":true}]");
        Run("refresh");
        TapItem("n9");
        TapButton("d_favoriteblack");
        screen = Run("back");
        Assert.DoesNotContain("Başlık n9", screen);
        Assert.Contains("Size özel bir Dünya", screen);
    }

    [Fact]
    public void NewsDetails_ShowsStory_FontShare_Comments_Votes_NewComment_FavouriteSavedOnBack()
    {
        Go("anasayfa");
        string screen = TapItem("n1");
        var page = (PageNewsDetails)Current;
        // The details screen shows the publish date, checked here through the current year.
        foreach (var text in new[] { "Başlık n1", DateTime.Now.Year.ToString(), "Özet n1", "Gövde n1", "Yorum c1", "Yorum c3" })
            Assert.Contains(text, screen);

        var title = Field<Label>(page, "labelTitle");
        // The font buttons move the title size by 2, from 30 to 32 and back to 30.
        TapButton("d_plus2");
        Assert.Equal(32, Phone.Loop.Invoke(() => title.FontSize));
        TapButton("d_minus2");
        Assert.Equal(30, Phone.Loop.Invoke(() => title.FontSize));
        Assert.Contains("SHARE \"Haber Paylaş\": https://news.test/n1", TapButton("d_share"));

        // c3 starts with 1 like; a thumbs-up makes it 2 and is stored locally, and a second tap
        // withdraws it.
        TapButton("d_thumbsup", "c3");
        Assert.Matches("\"id\":\"c3\".*?\"like\":2,", Get("/api/v6/comments?post_id=n1"));
        Assert.Contains("\"CommentId\":\"c3\",\"isLike\":true", File.ReadAllText(AppFile("FavoriteComments.txt")));
        TapButton("d_thumbsup", "c3");
        Assert.Matches("\"id\":\"c3\".*?\"like\":1,", Get("/api/v6/comments?post_id=n1"));

        // The comment editor caps its text at 400 characters, so 450 typed characters come out as
        // 400.
        Type(new string('x', 450));
        Assert.Equal(400, Phone.Loop.Invoke(() => Phone.Screen.Touchables.OfType<Editor>().Single().Text.Length));
        Type("Haber yorumu");
        Assert.Contains("ALERT Yorumlarınız iletilmiştir.", TapButton("Gönder"));
        Assert.Contains("Haber yorumu", Get("/api/v6/comments?post_id=n1"));

        // The favourite is written to the file only when the page is left, so the file is checked
        // after back. The loop toggles it on two more visits.
        var news = Field<ModelNews>(page, "News");
        TapButton("d_favorite");
        bool favourite = news.IsFavorite;
        Run("back");
        Assert.Equal(favourite, File.ReadAllText(AppFile("FavoriteArticles.txt")).Contains("\"n1\""));
        // Taken back and given again on later visits, the favourite follows each time.
        foreach (bool expected in new[] { !favourite, favourite })
        {
            TapItem("n1");
            TapButton("d_favorite");
            Run("back");
            Assert.Equal(expected, File.ReadAllText(AppFile("FavoriteArticles.txt")).Contains("\"n1\""));
        }
    }

    [Fact]
    public void LastMinute_ListsPosts_AndOpensOne()
    {
        string screen = Go("sondakika");
        Assert.IsType<PageNews>(Current);
        Assert.Contains("Başlık n1", screen);
        // g1 is not a last-minute post, so it stays off this list.
        Assert.DoesNotContain("Başlık g1", screen);
        Assert.Contains("Gövde n2", TapItem("n2"));
        Assert.IsType<PageNewsDetails>(Current);
    }

    [Fact]
    public void AllNews_ListsCategories_OpensCategoryPosts_AndAPost()
    {
        string screen = Go("tumhaberler");
        Assert.Contains("Finans", screen);
        Assert.Contains("Ekonomi", screen);
        // The finance category holds n1–n8; n9 belongs to cat-b and is absent.
        screen = TapItem(TestData.MarketLine);
        Assert.IsType<PageNews>(Current);
        Assert.Contains("Başlık n8", screen);
        Assert.DoesNotContain("Başlık n9", screen);
        Assert.Contains("Gövde n3", TapItem("n3"));
    }

    [Fact]
    public void ServerDownOrUnusableReply_AlertsAndKeepsThePage()
    {
        string screen = Go("tumhaberler");
        try
        {
            // Port 1 refuses the connection; the alert appears while the categories already shown
            // stay on screen.
            Utils.DomainName = "http://127.0.0.1:1";
            screen = Run("refresh");
            Assert.Contains("ALERT Kategoriler okunamadı", screen);
            Assert.Contains("Finans", screen);

            // A second server answers every request with HTML instead of JSON, which must trigger
            // the same alerts.
            var broken = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            broken.Run(context => context.Response.WriteAsync("<html>bakımdayız</html>"));
            broken.Start();
            Utils.DomainName = broken.Urls.First();
            Assert.Contains("ALERT Kategoriler okunamadı", Run("refresh"));
            Assert.Contains("ALERT Ana sayfa haberler okunamadı", Go("anasayfa"));
            broken.StopAsync().Wait();
            // A refused vote is logged with an exception that was never thrown.
            Assert.Null(Record.Exception(() => Logs.LogException("PostCommentVote", new Exception("Not Found"))));
            // A column whose details do not come still opens, with its title.
            Assert.Contains("BAŞLIK K1", TapItem("k1"));
        }
        finally
        {
            // The real server URL is restored even when an assertion fails, so later tests reach
            // the test server.
            Utils.DomainName = App.Url;
            Go("anasayfa");
        }
    }
}
