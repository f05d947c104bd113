/*
 * Turns a bound flag into an icon file name: set gives the black variant, unset the plain one. The
 * subclasses change only the two names and share the base Convert. Converting back throws.
 */
namespace Lornezo.Engines;

/// <summary>
/// Picks an icon by a bound flag: the black icon when set, the plain one when not.
/// </summary>
public class BoolToImageConverter : IValueConverter
{
    protected virtual string ImageOn => "d_favoriteblack.png";
    protected virtual string ImageOff => "d_favorite.png";

    public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Only a boxed true picks ImageOn. False, null or any non-bool value falls to ImageOff.
        return value is true ? ImageOn : ImageOff;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class BoolToImageLikeConverter : BoolToImageConverter
{
    protected override string ImageOn => "d_thumbsupblack.png";
    protected override string ImageOff => "d_thumbsup.png";
}

public class BoolToImageDislikeConverter : BoolToImageConverter
{
    protected override string ImageOn => "d_thumbsdownblack.png";
    protected override string ImageOff => "d_thumbsdown.png";
}
