/*
 * Picks a color from a bound numeric value: negatives get Utils.ColorNegative, positives get
 * Utils.ColorPositive, and zero or anything that cannot be converted gets Utils.ColorFontBlack;
 * ConvertBack always throws.
 */
using Lornezo.Engines;

namespace Lornezo.Engines;

public class ColorConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {

        try
        {
            // A null value converts to 0 and NaN fails both comparisons, so both end up with the
            // black font color.
            double MyVal = System.Convert.ToDouble(value);
            if (MyVal < 0) { return Utils.ColorNegative; }
            if (MyVal > 0) { return Utils.ColorPositive; }
            return Utils.ColorFontBlack;
        }
        catch
        {
            return Utils.ColorFontBlack;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
