/*
 * Turns bound HTML into plain text by removing tags with a non-greedy regex and then decoding
 * entities, so "<b>A &amp; B</b>" shows as "A & B"; null becomes an empty string.
 */
using System.Net;
using System.Text.RegularExpressions;
using Lornezo.Engines;

namespace Lornezo.Engines;

public class HtmlTextConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try {
            string tGet = value?.ToString() ?? String.Empty;
            // "." does not match a newline here, so a tag split across lines stays in the text.
            string tTrim = Regex.Replace(tGet, "<.*?>", String.Empty); 
            return WebUtility.HtmlDecode(tTrim); }
        catch { return "Şimdi"; }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
