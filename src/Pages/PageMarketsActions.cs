/*
 * Provides the section and button builders and the click handlers for the market page. AddLayer
 * makes one titled table whose rows come from a bindable layout over a passed collection, so later
 * changes to that collection add or remove rows without rebuilding the table. AddButton makes the
 * styled navigation buttons that go into the page's button grid. The click handlers push either
 * the index page or the parity page; the parity page gets a type number chosen by the button that
 * was pressed.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using Lornezo.Engines;
using Lornezo.Models;
using Microsoft.Maui.Devices;
using Colors = Microsoft.Maui.Graphics.Colors;
using Color = Microsoft.Maui.Graphics.Color;
using System;
using Application = Microsoft.Maui.Controls.Application;
using Grid = Microsoft.Maui.Controls.Grid;
using HorizontalAlignment = Microsoft.Maui.Controls.LayoutOptions;
using StackLayout = Microsoft.Maui.Controls.VerticalStackLayout;
using Label = Microsoft.Maui.Controls.Label;
using View = Microsoft.Maui.Controls.View;

namespace Lornezo.Pages
{
    public partial class PageMarkets
    {
        /// <summary>
        /// Builds a title label, a three-column header, a thick divider, and then a stack whose
        /// children are generated from ToBind with the row template. If construction throws
        /// partway, the error is logged and the partly filled stack is still returned, so the
        /// caller never receives null.
        /// </summary>
        private StackLayout AddLayer(string Title, ObservableCollection<ModelSessionStats> ToBind, Color LastColumnColor)
        {
            StackLayout TradesStack = new StackLayout();
            try
            {
                Label lbl = new Label
                {
                    Margin = new Thickness(10, 20, 0, 20),
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = HorizontalAlignment.Center,
                    FontFamily = Utils.ProgramFontName,
                    Text = Title,
                    TextColor = Utils.ColorFontBlack
                };
                TradesStack.Children.Add(lbl);
                var TradesGrid = new Grid
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // The header columns use the same star widths and margins as the template's
                // labels, so the headings line up with the values beneath them.
                Label SymbolLbl = new() { Text = "Sembol", FontSize = 15, FontAttributes = FontAttributes.Bold, FontFamily = Utils.ProgramFontName, Margin = new Thickness(20, 0, 0, 0) };
                Grid.SetColumn(SymbolLbl, 0);
                TradesGrid.Children.Add(SymbolLbl);
                Label PriceLbl = new() { Text = "Fiyat", FontSize = 15, FontAttributes = FontAttributes.Bold, FontFamily = Utils.ProgramFontName, Margin = new Thickness(40, 0, 0, 0) };
                Grid.SetColumn(PriceLbl, 1);
                TradesGrid.Children.Add(PriceLbl);
                Label PercentLbl = new() { Text = "% Fark", FontSize = 15, FontAttributes = FontAttributes.Bold, FontFamily = Utils.ProgramFontName, HorizontalOptions = HorizontalAlignment.End, Margin = new Thickness(0, 0, 20, 0) };
                Grid.SetColumn(PercentLbl, 2);
                TradesGrid.Children.Add(PercentLbl);
                TradesStack.Children.Add(TradesGrid);
                TradesStack.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = Utils.ColorFontBlack, Margin = new Thickness(20, 2, 20, 0), VerticalOptions = HorizontalAlignment.Center });
                DataTemplate dataTemplate = new(() =>
                {
                    // Invoked once per item in ToBind. Each row is a grid with a fixed height of
                    // 44, and its labels bind to the item's Symbol, Price and Percent properties
                    // through the item as binding context.
                    Grid row = new Grid
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Star }
                        },
                        RowDefinitions = { new RowDefinition { Height = 44 } }
                    };
                    Label symbol = new Label() { FontFamily = Utils.ProgramFontName, FontSize = 14, Margin = new Thickness(20, 0, 0, 0) };
                    Grid.SetColumn(symbol, 0);
                    symbol.SetBinding(Label.TextProperty, "Symbol");
                    row.Children.Add(symbol);
                    Label price = new Label() { FontFamily = Utils.ProgramFontName, FontSize = 14, Margin = new Thickness(40, 0, 0, 0) };
                    Grid.SetColumn(price, 1);
                    price.SetBinding(Label.TextProperty, "Price");
                    row.Children.Add(price);
                    // LastColumnColor is only the starting color: the TextColor binding two lines
                    // down sets the color from ColorConverter's result for the item's Percent
                    // value.
                    Label percent = new Label
                    { TextColor = LastColumnColor, FontAttributes = FontAttributes.Bold, FontFamily = Utils.ProgramFontName, FontSize = 14, HorizontalOptions = HorizontalAlignment.End, Margin = new Thickness(0, 0, 20, 0) };
                    Grid.SetColumn(percent, 2);
                    // Prefixes the value with a percent sign, so a Percent of 3.25 displays as "%
                    // 3.25".
                    percent.SetBinding(Label.TextProperty, new Binding("Percent", stringFormat: "% {0}"));
                    percent.SetBinding(Label.TextColorProperty, new Binding("Percent", converter: new ColorConverter()));
                    row.Children.Add(percent);
                    // The divider is drawn in the same grid cell as the labels and spans all three
                    // columns of the row.
                    BoxView separator = new BoxView { HeightRequest = 1.5, BackgroundColor = Utils.ColorFontBlack, Margin = new Thickness(20, 20, 20, 10), VerticalOptions = HorizontalAlignment.Center };
                    Grid.SetColumnSpan(separator, 3);
                    row.Children.Add(separator);
                    return row;
                });
                StackLayout rows = new StackLayout { Margin = new Thickness(5, 15, 0, 0) };
                // Because the items source is an observable collection, the Clear and Add calls in
                // GetStats regenerate these rows automatically.
                BindableLayout.SetItemsSource(rows, ToBind);
                BindableLayout.SetItemTemplate(rows, dataTemplate);
                TradesStack.Children.Add(rows);
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
            return TradesStack;
        }

        /// <summary>
        /// Returns a bold, rounded button with its click handler attached and its grid row and
        /// column already set, so the caller only needs to add it to a grid. Returns null if
        /// building the button throws.
        /// </summary>
        private Button AddButton(string Title, int Row, int Column, EventHandler Function)
        {
            try
            {
                var Button = new Button
                {
                    Text = Title,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Utils.ColorFontBlack,
                    TextColor = Colors.White,
                    FontFamily = Utils.ProgramFontName,
                    CornerRadius = 6,
                    Margin = new Thickness(5, 0, 5, 0)
                };

                // Uses font size 14 on iOS when the device model identifier contains "iPhone14",
                // and 15 everywhere else.
                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Model.Contains("iPhone14"))
                {
                    Button.FontSize = 14;
                }
                else
                {
                    Button.FontSize = 15;
                }

                Button.Clicked += Function;
                Grid.SetRow(Button, Row);
                Grid.SetColumn(Button, Column);
                // Attaches the VisualStateGroup supplied by the base page, so every button built
                // here uses the same visual state definitions.
                VisualStateManager.SetVisualStateGroups(Button, new VisualStateGroupList { VisualStateGroup });
                return Button;
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
            return null;
        }

        private void BtnIndex_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The returned task is not awaited, so this catch only sees failures raised before
                // the first await; navigation errors are logged inside GotoMarketIndex.
                GotoMarketIndex();
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private async Task GotoMarketIndex()
        {
            try
            {
                PageMarketsIndex page = new PageMarketsIndex("Endeksler");
                // Pushes the new page onto the navigation stack of the application's current main
                // page.
                await Application.Current.MainPage.Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private void BtnParity_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Three buttons share the parity page and differ only by this number: 0 here, 1
                // for the Altın button and 2 for the Emtia button.
                GotoMarketParity(0);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private void BtnGold_Clicked(object sender, EventArgs e)
        {
            try
            {
                GotoMarketParity(1);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private void BtnEmtia_Clicked(object sender, EventArgs e)
        {
            try
            {
                GotoMarketParity(2);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        /// <summary>
        /// Passes Type unchanged to the PageMarketsParity constructor with a fixed title, and logs
        /// any failure to build or push the page.
        /// </summary>
        private async Task GotoMarketParity(int Type)
        {
            try
            {
                PageMarketsParity page = new PageMarketsParity("Pariteler", Type);
                await Application.Current.MainPage.Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
    }
}
