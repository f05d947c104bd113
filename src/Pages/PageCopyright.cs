/*
 * Builds a static legal-notice page: a scroll view holding a bold, centred heading followed by one
 * label per string in Paragraphs, in list order.
 */
using Lornezo.Engines;

namespace Lornezo.Pages;

/// <summary>
/// The legal notice ("Yasal Uyarı"): a heading and its paragraphs in a scroll view, built in code
/// in the style of PageTag.
/// </summary>
public class PageCopyright : PageLayoutMain
{
    /// <summary>
    /// Static and read-only, shared by every instance; the list's order is the display order, and
    /// adding a string adds a paragraph.
    /// </summary>
    private static readonly List<string> Paragraphs = new List<string>
    {
        "Bu uygulamada yayımlanan haber, yazı, fotoğraf, video ve diğer tüm içeriklerin her türlü hakkı yayıncı kuruluşa aittir.",
        "İçerikler, kaynak gösterilmeden ve yazılı izin alınmadan kısmen veya tamamen kopyalanamaz, çoğaltılamaz, yeniden yayımlanamaz.",
        "Köşe yazılarında yer alan görüşler yazarlarına aittir ve yayın kuruluşunun görüşlerini yansıtmayabilir.",
        "Piyasa verileri bilgi amaçlıdır, 15 dakika gecikmeli gelir ve yatırım tavsiyesi niteliği taşımaz.",
        "Okur yorumlarının sorumluluğu yorumu yazan kişiye aittir; hukuka aykırı yorumlar yayından kaldırılabilir."
    };

    /// <summary>
    /// Unlike PageArticles there is no try/catch here, so a failure while building reaches whoever
    /// creates the page.
    /// </summary>
    public PageCopyright()
    {
        ScrollView scroll = new ScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
        };

        // The 20-unit side margins and 10-unit spacing separate the paragraphs; the heading's own
        // margins add space above and below it.
        VerticalStackLayout stack = new VerticalStackLayout
        {
            Margin = new Thickness(20, 20, 20, 10),
            Spacing = 10,
        };

        stack.Children.Add(new Label
        {
            Margin = new Thickness(0, 10, 0, 20),
            Text = "YASAL UYARI",
            FontSize = 22,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Utils.ColorFontBlack,
            FontFamily = Utils.ProgramFontName,
            FontAttributes = FontAttributes.Bold,
        });

        foreach (string paragraph in Paragraphs)
        {
            stack.Children.Add(new Label
            {
                Text = paragraph,
                FontSize = 16,
                TextColor = Utils.ColorFontBlack,
                FontFamily = Utils.ProgramFontName,
            });
        }

        scroll.Content = stack;

        // The page's title text is hidden because the heading label inside the content already
        // names the page.
        PageTitle.IsVisible = false;
        PageMain.Children.Add(scroll);
        Content = Full;
    }
}
