/*
 * Builds header views in code: a grid showing an upper-cased bold title in a given color, and a
 * rounded border holding a centered image button.
 */
using Microsoft.Maui.Graphics;

namespace Lornezo.Engines;

public static class UIHelper
{
    public static Grid GetTextHeader(string Title, Color Color)
    {

        // Two columns are defined, auto then star, but only column 0 is filled, so the second just
        // takes up the remaining width.
        Grid MyHeader = new Grid
        {
            ColumnSpacing = 10,
            Margin = new Thickness(10, 10, 10, 20),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };

        // Utils.ToUpper applies Turkish casing, so "i" becomes "İ".
        Label MyHeaderTextLabel = new Label { Text = Utils.ToUpper(Title), FontSize = 20, FontAttributes = FontAttributes.Bold, FontFamily = Utils.ProgramFontName, TextColor = Color };
        Grid.SetColumn(MyHeaderTextLabel, 0);
        MyHeader.Children.Add(MyHeaderTextLabel);

        return MyHeader;
    }

    public static Border GetImageHeader(string Path)
    {

        // The stroke uses the page background color, so the rounded outline blends into the page.
        Border MyBorder = new Border()
        {
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
            Margin = new Thickness(10, 2, 10, 2),
            Stroke = Utils.ColorBackGroundAll,
            HeightRequest = 44
        };


        // Path is used directly as the image source, and no Clicked handler is attached here, so a
        // caller that needs taps adds one to the returned border's content.
        ImageButton MyButton = new ImageButton { Source = Path, HeightRequest = 26, HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center, VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Center };
        MyBorder.Content = MyButton;

        return MyBorder;
    }
}
