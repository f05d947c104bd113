/*
 * Drives the columnist, reply, gallery, market and static pages through the AppTest helpers. Go
 * opens a route, and TapItem or TapButton touch an item or button and return the rendered text
 * screen. When TapButton gets an id as its second argument, it acts on that item's button. Current
 * is the page now shown, and Get reads the test server's API, so each touch can be checked against
 * the server's counts and the files under the app folder. Every expected value traces back to
 * TestData, such as column k1 by au-1 with comments c4 and c6 and reply c5.
 */
using System.Collections.ObjectModel;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Pages;

namespace Lornezo.Tests;

/// <summary>The columnist, comment, gallery, market and static pages, used as a user uses them.</summary>
public class ColumnTests : AppTest
{
    public ColumnTests(AppFixture app) : base(app) { }

    [Fact]
    public void ColumnDetails_AuthorBodyComments_VotesSwitch_Replies_NewComment_AllColumns()
    {
        Go("anasayfa");
        // k1 sits at headline location 2 in TestData, so it can be tapped straight from the home
        // page.
        string screen = TapItem("k1");
        Assert.IsType<PageArticleDetails>(Current);
        foreach (var text in new[] { "Selin Aydın", "selin@test.example", "BAŞLIK K1", "Gövde k1", "Yorum c4", "Yorum c6" })
            Assert.Contains(text, screen);

        // c4 starts with 7 likes, so a thumbs-up shows the filled icon with 8, and the server
        // stores 8.
        screen = TapButton("d_thumbsup", "c4");
        Assert.Contains("(d_thumbsupblack.png)  8", screen);
        Assert.Matches("\"id\":\"c4\".*?\"like\":8,\"dislike\":0", Get("/api/v6/comments?post_id=k1"));
        // Switching to thumbs-down takes the like back (8 → 7) and adds a dislike (0 → 1). The
        // server, the screen and the stored vote in FavoriteComments.txt all follow.
        screen = TapButton("d_thumbsdown", "c4");
        Assert.Matches(@"\(d_thumbsup\.png\)  7  \[\d+\] \(d_thumbsdownblack\.png\)  1", screen);
        Assert.Matches("\"id\":\"c4\".*?\"like\":7,\"dislike\":1", Get("/api/v6/comments?post_id=k1"));
        Assert.Contains("\"CommentId\":\"c4\",\"isLike\":false,\"isDislike\":true", File.ReadAllText(AppFile("FavoriteComments.txt")));
        // A second thumbs-down withdraws the vote: dislike returns to 0 while like stays at 7.
        TapButton("d_thumbsdown", "c4");
        Assert.Matches("\"id\":\"c4\".*?\"like\":7,\"dislike\":0", Get("/api/v6/comments?post_id=k1"));

        // c5 has c4 as its parent, so c4's comment button opens the replies page with c5 listed.
        Assert.Contains("Yorum c5", TapButton("d_comment", "c4"));
        Assert.IsType<PageCommentSubs>(Current);
        Run("back");

        // The comment is stored on the server under the app's fixed mobile-user name. Tapping send
        // again right after gives no confirmation alert.
        Type("Köşe yorumu");
        Assert.Contains("ALERT Yorumlarınız iletilmiştir.", TapButton("Gönder"));
        Assert.Contains("\"name\":\"Mobil kullanıcı\",\"comment_text\":\"Köşe yorumu\"", Get("/api/v6/comments?post_id=k1"));
        Assert.DoesNotContain("iletilmiştir", TapButton("Gönder"));

        // k2 is au-1's other column, so it shows up on the author's full list.
        screen = TapButton("Yazarın Tüm Yazıları");
        Assert.IsType<PageArticles>(Current);
        Assert.Contains("Başlık k2", screen);
    }

    [Fact]
    public void Replies_ListedVotedAndPostedUnderTheComment()
    {
        Go("anasayfa");
        TapItem("k1");
        string screen = TapButton("d_comment", "c4");
        Assert.Contains("Yorum c5", screen);

        TapButton("d_thumbsup", "c5");
        Assert.Matches("\"id\":\"c5\".*?\"like\":4,", Get("/api/v6/comments?post_id=k1"));
        TapButton("d_thumbsup", "c5");

        Type("Yanıtım");
        Assert.Contains("ALERT Yorumlarınız iletilmiştir.", TapButton("Gönder"));
        Assert.DoesNotContain("iletilmiştir", TapButton("Gönder"));
        Run("back");
        Run("back");
        TapItem("k1");
        Assert.Contains("Yanıtım", TapButton("d_comment", "c4"));
    }

    [Fact]
    public void Gallery_ShowsStoryAndEveryItem()
    {
        Go("anasayfa");
        string screen = TapItem("g1");
        Assert.IsType<PageGalleryDetails>(Current);
        foreach (var text in new[] { "Başlık g1", "Özet g1", "Gövde g1", "Birinci & kare", "İkinci kare" })
            Assert.Contains(text, screen);
    }

    [Fact]
    public void Authors_ListLatestColumns_OpenColumnsMarkRead_ButtonsSwitch()
    {
        // Removing au-1's read list makes every one of its columns start unread.
        File.Delete(AppFile("ReadArticles_au-1.txt"));
        string screen = Go("yazarlar");
        Assert.Contains("Selin Aydın", screen);
        Assert.Contains("Başlık k1", screen);
        Assert.Contains("Başlık k3", screen);

        // Unread titles render with {#E9E9E9}. Opening k2 writes its id to ReadArticles_au-1.txt,
        // and on return k2 is drawn with {#D3D3D3} while k1 stays unread.
        screen = TapItem("au-1");
        Assert.IsType<PageArticles>(Current);
        Assert.Contains("{#E9E9E9} Başlık k2", screen);
        TapItem("k2");
        Assert.IsType<PageArticleDetails>(Current);
        Assert.Equal("k2", File.ReadAllText(AppFile("ReadArticles_au-1.txt")).Trim());
        screen = Run("back");
        Assert.Contains("{#D3D3D3} Başlık k2", screen);
        Assert.Contains("{#E9E9E9} Başlık k1", screen);

        Go("yazarlar");
        TapButton("Günün Yazarları");
        Assert.IsType<PageAuthorsDaily>(Current);
        TapButton("Tüm Yazarlar");
        Assert.IsType<PageAuthors>(Current);
    }

    [Fact]
    public void TodaysAuthors_OnlyWithAColumnToday_OpenTheLatest()
    {
        // k1 is 60 minutes old, while k3, au-2's only column, is five days old, so only au-1
        // counts for today. Tapping au-1 opens its latest column directly.
        string screen = Go("gununyazarlari");
        Assert.Contains("Selin Aydın", screen);
        Assert.DoesNotContain("Kerem Doğan", screen);
        Assert.Contains("BAŞLIK K1", TapItem("au-1"));
        Assert.IsType<PageArticleDetails>(Current);
    }

    [Fact]
    public void Markets_TopsOfTenWithColour_AndTheFourListPages()
    {
        // Of the 12 shares, HIS1–HIS7 rise and HIS8–HIS12 fall, giving 7 risers and 5 fallers. The
        // traded list stops at 10. HIS7 has price 70 and change +7, and HIS12 has price 120 and
        // change -(12-7) = -5.
        string screen = Go("piyasalar");
        var page = (PageMarkets)Current;
        Assert.Equal(7, Field<ObservableCollection<ModelSessionStats>>(page, "TopInc").Count);
        Assert.Equal(5, Field<ObservableCollection<ModelSessionStats>>(page, "TopDec").Count);
        Assert.Equal(10, Field<ObservableCollection<ModelSessionStats>>(page, "TopTra").Count);
        Assert.Contains("HIS7  70  % 7 (+)", screen);
        Assert.Contains("HIS12  120  % -5 (-)", screen);

        // Each list page shows its own quote, and back returns to the markets page before the next
        // button is tapped.
        foreach (var (button, text) in new[] { ("Endeksler", "XU100"), ("Pariteler", "EUR/USD"), ("Altın", "Gram Altın"), ("Emtia", "Brent") })
        {
            Assert.Contains(text, TapButton(button));
            Run("back");
        }
        // The currency page also carries the GBP quote, with bid and ask printed to three
        // decimals.
        Assert.Contains("GBP  43.800  43.900  % 0.1 (+)", TapButton("Pariteler"));
    }

    [Fact]
    public void StaticPages_Open()
    {
        // The two masthead routes share the PageTag page. The home footer's legal-notice button
        // opens PageCopyright.
        Assert.Contains("MAVİ GAZETE", Go("kunyepaper"));
        Assert.IsType<PageTag>(Current);
        Go("kunyeweb");
        Assert.IsType<PageTag>(Current);
        Assert.Contains("YASAL UYARI", Go("yasaluyari"));
        Assert.Contains("Ayarlar", Go("ayarlar"));
        Go("anasayfa");
        TapButton("YASAL UYARI");
        Assert.IsType<PageCopyright>(Current);
    }
}
