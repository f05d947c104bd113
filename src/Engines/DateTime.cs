/*
 * Holds two one-way date converters: TimeConverter turns a tr-TR formatted date string into a
 * Turkish elapsed-time label, and DateTimeToStringConverter formats a DateTime with a fixed
 * invariant pattern; ConvertBack throws in both.
 */
using Lornezo.Engines;

namespace Lornezo.Engines;

public class TimeConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            string sTimeVal = (string)value;
            DateTime datetime;
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("tr-TR");
            // The string must spell out the full Turkish month name under tr-TR, for example
            // "Mart", and use a 24-hour time.
            string format = "dd MMMM yyyy HH:mm";
            // A date that does not parse yields "Şimdi", as a non-string value does.
            if (!DateTime.TryParseExact(sTimeVal, format, provider, System.Globalization.DateTimeStyles.None, out datetime)) { return "Şimdi"; }

            // Only the largest nonzero unit is shown: 1 day 3 hours gives "1 gün", and 2 hours 59
            // minutes gives "2 saat"; under a minute, or any future date (all parts negative),
            // gives "Şimdi".
            TimeSpan span = DateTime.Now - datetime;
            if (span.Days > 0) { return span.Days + " gün"; }
            else if (span.Hours > 0) { return span.Hours + " saat"; }
            else if (span.Minutes > 0) { return span.Minutes + " dakika"; }
            else { return "Şimdi"; }
        }
        catch
        {
            return "Şimdi";
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class DateTimeToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        // Any value that is not a DateTime, null included, becomes an empty string rather than an
        // error.
        if (value is DateTime dateTime) return dateTime.ToString(format: "dd.MM.yyyy HH:mm", provider: System.Globalization.CultureInfo.InvariantCulture);
        return string.Empty;

    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
