namespace Lornezo.Engines;

/// <summary>
/// Shows a bound text in Turkish upper case, as Utils.ToUpper does.
/// </summary>
public class UppercaseConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value is string text ? Utils.ToUpper(text) : "";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
