// Stand-in for the phone's screen: draws the current page as text, as the platform handlers
// would draw it, and numbers everything that can be touched.
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Lornezo.Engines;

namespace Lornezo.Device;

public class Screen
{
    /// <summary>What the last drawing numbered: views with a tap recognizer, buttons, editors.</summary>
    public List<View> Touchables { get; } = new();

    // Items of CollectionView/CarouselView realized from their ItemTemplate, kept as a platform
    // handler keeps its cells, so a number still means the same view at the next touch.
    readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> cells = new();

    public string Draw(Element root)
    {
        Touchables.Clear();
        return string.Join("\n", Lines(root).Where(l => l.Trim().Length > 0));
    }

    List<string> Lines(Element element)
    {
        var lines = new List<string>();
        if (element is VisualElement { IsVisible: false }) return lines;
        string mark = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            ? Number(view) + (view.BackgroundColor is Color bg ? "{" + bg.ToArgbHex() + "} " : "")
            : null;

        switch (element)
        {
            case Label label:
                lines.Add(LabelText(label));
                break;
            case Button button:
                lines.Add(Number(button) + button.Text);
                break;
            case ImageButton imageButton:
                lines.Add(Number(imageButton) + "(" + SourceName(imageButton.Source) + ")");
                break;
            case Editor editor:
                lines.Add(Number(editor) + "✎ " + (string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text));
                break;
            case Image image when image.Source is FileImageSource:
                lines.Add("(" + SourceName(image.Source) + ")");
                break;
            case WebView webView:
                lines.AddRange(WebText(webView.Source));
                break;
            default:
                var children = Children(element).Select(Lines).ToList();
                bool sideBySide = element is HorizontalStackLayout || element is Grid { ColumnDefinitions.Count: > 1 };
                if (sideBySide && children.All(c => c.Count <= 1))
                    lines.Add(string.Join("  ", children.SelectMany(c => c)));
                else
                    lines.AddRange(children.SelectMany(c => c));
                break;
        }

        if (mark != null)
        {
            if (lines.Count == 0) lines.Add(mark);
            else lines[0] = mark + lines[0];
        }
        return lines;
    }

    string Number(View view)
    {
        Touchables.Add(view);
        return "[" + Touchables.Count + "] ";
    }

    static string LabelText(Label label)
    {
        string text = label.FormattedText?.ToString() ?? label.Text ?? "";
        if (label.TextColor == Utils.ColorPositive) text += " (+)";
        else if (label.TextColor == Utils.ColorNegative) text += " (-)";
        return text;
    }

    static string SourceName(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        _ => "button"
    };

    static IEnumerable<string> WebText(WebViewSource source)
    {
        if (source is UrlWebViewSource url) return new[] { "(web) " + url.Url };
        if (source is not HtmlWebViewSource html || html.Html == null) return Array.Empty<string>();
        string text = Regex.Replace(html.Html, "<(style|script)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        text = Regex.Replace(text, "<(/p|br|/h[1-6]|/div|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
        text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
        return text.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
    }

    IEnumerable<Element> Children(Element element) => element switch
    {
        ContentPage page => new[] { page.Content },
        ScrollView scroll => new[] { scroll.Content },
        Border border => new[] { border.Content },
        ContentView content => new[] { content.Content },
        ItemsView items => Realize(items),
        Layout layout => layout.Children.OfType<Element>(),
        _ => Array.Empty<Element>()
    };

    IEnumerable<Element> Realize(ItemsView items)
    {
        // Every item is given a view at once and kept while the ItemsView lives, even after the
        // item leaves the source; a platform CollectionView creates cells only as they scroll into
        // view.
        if (items.ItemsSource == null || items.ItemTemplate == null) return Array.Empty<Element>();
        var realized = cells.GetOrCreateValue(items);
        var views = new List<Element>();
        foreach (var item in items.ItemsSource)
        {
            if (!realized.TryGetValue(item, out var view))
            {
                view = (View)items.ItemTemplate.CreateContent();
                view.BindingContext = item;
                realized[item] = view;
            }
            views.Add(view);
        }
        return views;
    }
}
