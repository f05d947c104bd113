/*
 * Holds app-wide settings and helpers: mutable static fields for the title, site address, font
 * name and palette, plus methods for a blocking HTTP GET, HTML page wrappers, link removal,
 * Turkish upper-casing, a width-based size value, alerts and a chart page. ColorBackGroundAllStr
 * feeds both ColorBackGroundAll and the CSS background in SetJustify and SetPage, so native and
 * web views share one background. Because the fields are public and not readonly, a change at
 * runtime is seen by every later reader.
 */
using Lornezo.Engines;
using Microsoft.Maui.Graphics;
using RestSharp;

namespace Lornezo.Engines;

public static class Utils
{
    public static string ProgramTitle = "DÜNYA";
    public static string DomainName = "https://www.news-portal.example";
    public static string ProgramFontName = "Roboto";

    /// <summary>
    /// Stored without '#' because it is both parsed by Color.FromArgb and pasted after a '#' in the
    /// CSS.
    /// </summary>
    public static string ColorBackGroundAllStr = "E9E9E9";

    public static Color ColorFontBlue = Color.FromArgb("145187");
    public static Color ColorFontYellow = Color.FromArgb("EDC56B");
    public static Color ColorFontBlack = Color.FromArgb("1D1D1B");
    public static Color ColorFontRed = Color.FromArgb("DA2128");
    public static Color ColorPositive = Color.FromArgb("00E000");
    public static Color ColorNegative = Color.FromArgb("E90000");

    public static Color ColorSoft1 = Color.FromArgb("E5EFDA");
    public static Color ColorSoft4 = Color.FromArgb("F4E5C0");
    public static Color ColorSoft5 = Color.FromArgb("E5D5D2");

    /// <summary>
    /// Static initializers run in textual order, so this must stay below ColorBackGroundAllStr or
    /// it would read the string before it is set.
    /// </summary>
    public static Color ColorBackGroundAll = Color.FromArgb(ColorBackGroundAllStr);
    public static Color ColorBackGroundSectionTitle = Color.FromArgb("EBF6FF");
    public static Color ColorBackGroundPageTitle = Color.FromArgb("E9E9E9");
    public static Color ColorBackGroundProgramTitle = Color.FromArgb("DA2128");
    public static Color ColorBackGroundTopScroll = Color.FromArgb("145187");

    public static Color ColorBackGroundTopReadTitle = Color.FromArgb("878787");
    public static Color ColorBackGroundTopRead = Color.FromArgb("E0E0E0");
    public static Color ColorArticletListItemsRead = Colors.LightGray;


    /// <summary>
    /// Path is appended directly to DomainName, so it must start with "/". Blocks the calling
    /// thread; a failed request or an unsuccessful response throws (RestSharp's Get), and each
    /// service catches it and shows its "okunamadı" alert.
    /// </summary>
    public static string RestAPICall(string path)
    {
        using var client = new RestClient(DomainName + path);
        var request = new RestRequest();
        request.Method = Method.Get;
        request.RequestFormat = DataFormat.Json;

        var response = client.Get(request);
        // If the response reports failure without throwing, an empty string is returned instead of
        // the body.
        if (response.IsSuccessful)
        {
            return response.Content;
        }
        return "";
    }

    public static string SetJustify(string text)
    {
        // text is inserted as is, without escaping; paragraphs are justified at 18px, and the font
        // is loaded from a relative file named ProgramFontName plus ".ttf".
        return @"<!DOCTYPE html>
<html>
<meta name='viewport' content='width=device-width,initial-scale=1, maximum-scale=1' font-family: 'Arial', Arial
/><head>
<style>@font-face {    font-family: '" + ProgramFontName + @"';    src: url('" + ProgramFontName + @".ttf') format('truetype');}body {    background-color:#" + ColorBackGroundAllStr + @";    overflow: scroll;    font-family: '" + ProgramFontName + @"', serif;}img {    margin: 0; padding: 0; display: block; max-width: 100%; height: auto;}p {    text-align: justify;    inter-word;    color: black;    display: block;    font-size: 18px;    font-family: '" + ProgramFontName + @"', serif;}img {    object-fit: scale-down;    display: block;}</style>
</head>
<body>
" + text + @"</body></html>";
    }

    public static string SetPage(string text)
    {
        // Same wrapper as SetJustify but without justification or a font source URL, with 16px
        // paragraphs and bold text also set to the program font.
        return @"<!DOCTYPE html>
<html>
<meta name='viewport' content='width=device-width,initial-scale=1, maximum-scale=1' font-family: 'Arial', Arial
/><head>
<style>@font-face {    font-family: '" + ProgramFontName + @"';}body {    background-color:#" + ColorBackGroundAllStr + @";    overflow: scroll;    font-family: '" + ProgramFontName + @"', serif;}img {    margin: 0; padding: 0; display: block; max-width: 100%; height: auto;}p {    inter-word;    color: black;    display: block;    font-size: 16px;    font-family: '" + ProgramFontName + @"';}b {    font-family: '" + ProgramFontName + @"';}img {    object-fit: scale-down;    display: block;}</style>
</head>
<body>
" + text + @"</body></html>";
    }

    public enum AddLocation
    {
        MainTop = 252,
        MainMiddle = 253,
        MainPopUp = 254,
        NewsCategoryTop = 255,
        NewsDetailsTop = 256,
        MainBellow = 257
    }


    public static string RemoveHyperLinks(string htmlContent)
    {
        // Removes the whole anchor along with its link text, not just the tags, so "see <a
        // href='x'>here</a>." becomes "see ."; a link whose text spans lines is left in place.
        string pattern = @"<a[^>]*>(.*?)<\/a>";
        return System.Text.RegularExpressions.Regex.Replace(htmlContent, pattern, string.Empty);
    }

    public enum GUIItem
    {
        BackGround = 0,
        ArticletListItemsRead = 1,
        HamburgerMenuItems = 2
    }

    /// <summary>
    /// Each member's value is the numeric size, e.g. (int)FontSize.Medium is 18.
    /// </summary>
    public enum FontSize
    {
        Mini = 12,
        MiniPlus = 13,
        Small = 14,
        SmallPlus = 15,
        Button = 16,
        ButtonPlus = 17,
        Medium = 18,
        MediumPlus = 19,
        Middle = 20,
        MiddlePlus = 21,
        Large = 22
    }

    public static double GetMultiplier(int width)
    {
        var ratio = 0.15;

        // Later checks override earlier ones, so the smallest matching threshold wins: 1000 gives
        // 0.17 × 1000 = 170, 1250 gives 0.15 → 187.5, 1500 gives 0.12 → 180, 1650 gives 0.11 →
        // 181.5, and above 1700 the 0.15 default stays, so 1800 gives 270.
        if (width <= 1700) ratio = 0.11;
        if (width <= 1600) ratio = 0.12;
        if (width < 1500) ratio = 0.13;
        if (width < 1400) ratio = 0.14;
        if (width < 1300) ratio = 0.15;
        if (width < 1200) ratio = 0.16;
        if (width < 1100) ratio = 0.17;
        return width * ratio;
    }

    public static string ToUpper(string text)
    {
        // Under tr-TR casing "i" maps to "İ" and "ı" to "I", so "istanbul" becomes "İSTANBUL"; a
        // null text throws at Replace.
        System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("tr-TR");
        text = text.Replace("i", "İ");
        return provider.TextInfo.ToUpper(text);
    }

    public static async Task ShowAllert(string title, string message, string buttontext)
    {
        // Goes through Application.Current.MainPage, whereas Logs uses Shell.Current; the await
        // ends only once the alert's button is pressed.
        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(title, message, buttontext);

    }

    public static string GetTradingView(string symbol)
    {
        // symbol is placed inside a JavaScript string literal without escaping, and the widget
        // script loads from TradingView's servers, so the page needs network access to draw the
        // chart.
        return @"
            <!DOCTYPE html>
            <html>
            <head>
                <script type='text/javascript' src='https://s3.tradingview.com/tv.js'></script>
            </head>
            <body>
                <div id='tradingview_chart'></div>
                <script type='text/javascript'>
                    new TradingView.widget({
                        // autosize: 'true',
                        container_id: 'tradingview_chart',
                        width: '100%',
                        height: '650',
                        symbol: 'SYMBOL_PLACEHOLDER', // Change to desired symbol
                        interval: 'D',
                        timezone: 'Etc/UTC',
                        theme: 'dark',
                        style: '1',
                        locale: 'en',
                        toolbar_bg: '#f1f3f6',
                        enable_publishing: false,
                        allow_symbol_change: true,
                        save_image: false,
                        studies: [''],
                    });
                </script>
            </body>
            </html>".Replace("SYMBOL_PLACEHOLDER", symbol);
    }
}
