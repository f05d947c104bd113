/*
 * Builds a market-quotes page whose content depends on a numeric type. Type 0 shows the Spot,
 * GrandBazaar, Parite and Tcmb tables, type 1 a Gold table and type 2 an Emtia table, all below a
 * WebView whose HTML comes from Utils.GetTradingView for one symbol. Each table is a stack whose
 * rows come from a data template bound to one of the page's ObservableCollection fields.
 * Navigating to the page sets the RefreshView's IsRefreshing flag, which fires
 * RefreshView_Refresh. That awaits GetStats, which fetches from ServiceParity on a worker task and
 * refills the matching collections on the main thread, so the bound rows are rebuilt.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace Lornezo
{
    public class PageMarketsParity : ContentPage
    {
        /// <summary>
        /// Type picks the page kind: 0, 1 or 2. Any other value adds no tables and makes GetStats
        /// fetch nothing.
        /// </summary>
        int Type = 0;
        /// <summary>
        /// Each collection is created once and bound once by AddLayer, and refreshes only clear and
        /// refill it, so the binding keeps working. Type 0 uses Spot, GrandBazaar, Parite and Tcmb,
        /// type 1 uses Gold and type 2 uses Emtia; the collections a type doesn't use stay empty
        /// and unbound.
        /// </summary>
        ObservableCollection<ModelParity> Spot = new ObservableCollection<ModelParity>();
        ObservableCollection<ModelParity> GrandBazaar = new ObservableCollection<ModelParity>();
        ObservableCollection<ModelParity> Parite = new ObservableCollection<ModelParity>();
        ObservableCollection<ModelParity> Tcmb = new ObservableCollection<ModelParity>();
        ObservableCollection<ModelParity> Gold = new ObservableCollection<ModelParity>();
        ObservableCollection<ModelParity> Emtia = new ObservableCollection<ModelParity>();
        ServiceParity service = new ServiceParity();
        /// <summary>
        /// refreshView is the page's root content, and its Refreshing event drives every data load.
        /// </summary>
        RefreshView refreshView = new RefreshView();
        /// <summary>
        /// Builds one titled table: a title label, a four-column header, a 2-unit rule, then a
        /// stack that gets one row per item in ToBind. On an exception it logs and returns whatever
        /// was added so far, so a table may appear partial rather than breaking the page.
        /// </summary>
        VerticalStackLayout AddLayer(string Title, ObservableCollection<ModelParity> ToBind)
        {
            // FSize is the font size for data cells; the header labels use 16.
            int FSize = 13;
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Model.Contains("iPhone14")) { FSize = 13; }

            VerticalStackLayout layout = new VerticalStackLayout();
            try
            {
                layout.Children.Add(new Label { Margin = new Thickness(10, 20, 0, 10), FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.StartAndExpand, FontFamily = Utils.ProgramFontName, Text = Title, TextColor = Utils.ColorFontBlack });

                // Header and data rows both use four equal star columns, so the headings line up
                // over the Symbol, Bid, Ask and Percent values.
                layout.Children.Add(new Grid
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    ColumnDefinitions =
                                            {
                                                new ColumnDefinition { Width = GridLength.Star },
                                                new ColumnDefinition { Width = GridLength.Star },
                                                new ColumnDefinition { Width = GridLength.Star },
                                                new ColumnDefinition { Width = GridLength.Star }
                                            }
                ,
                    Children = {
                        new Label { Text = "Sembol",FontSize=16,FontAttributes=FontAttributes.Bold,FontFamily= Utils.ProgramFontName,Margin=new Thickness(10,0,0,0) }.Apply(x=>Grid.SetColumn(x,0)),
                        new Label { Text = "Alış",FontSize=16,FontAttributes=FontAttributes.Bold,FontFamily= Utils.ProgramFontName,Margin=new Thickness(10,0,0,0) }.Apply(x=>Grid.SetColumn(x,1)),
                        new Label { Text = "Satış",FontSize=16,FontAttributes=FontAttributes.Bold,FontFamily= Utils.ProgramFontName,Margin=new Thickness(10,0,0,0) }.Apply(x=>Grid.SetColumn(x,2)),
                        new Label { Text = "% Fark" ,FontSize=16,FontAttributes=FontAttributes.Bold,FontFamily= Utils.ProgramFontName,Margin=new Thickness(20,0,0,0) }.Apply(x=>Grid.SetColumn(x,3)),
                    }
                });

                layout.Children.Add(new BoxView { HeightRequest = 2, BackgroundColor = Utils.ColorFontBlack, Margin = new Thickness(5, 2, 5, 0), VerticalOptions = LayoutOptions.Center });

                VerticalStackLayout CollView = new VerticalStackLayout { Margin = new Thickness(5, 15, 0, 0) };
                // The template runs once per item. Each row grid has a single 44-unit row, so the
                // four labels and the separator BoxView share that row, with the line centred
                // vertically across all four columns.
                DataTemplate dataTemplate = new DataTemplate(() =>
                {
                    Grid grid = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Star }
                        },
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition{Height = new GridLength(44)}
                        }
                    };
                    grid.Children.Add(new Label { FontFamily = Utils.ProgramFontName, Margin = new Thickness(10, 0, 0, 0), FontSize = FSize, }.Apply(x =>
                    {
                        Grid.SetColumn(x, 0);
                        x.SetBinding(Label.TextProperty, new Binding("Symbol"));
                    }));
                    grid.Children.Add(new Label { FontFamily = Utils.ProgramFontName, Margin = new Thickness(10, 0, 0, 0), FontSize = FSize }.Apply(x =>
                    {
                        Grid.SetColumn(x, 1);
                        // F3 fixes three decimals: a Bid of 32.45678 shows as 32.457, and 5 shows
                        // as 5.000.
                        x.SetBinding(Label.TextProperty, new Binding("Bid", stringFormat: "{0:F3}"));
                    }));
                    grid.Children.Add(new Label { FontFamily = Utils.ProgramFontName, Margin = new Thickness(10, 0, 0, 0), FontSize = FSize }.Apply(x =>
                    {
                        Grid.SetColumn(x, 2);
                        x.SetBinding(Label.TextProperty, new Binding("Ask", stringFormat: "{0:F3}"));
                    }));
                    grid.Children.Add(new Label { FontFamily = Utils.ProgramFontName, FontSize = FSize, FontAttributes = FontAttributes.Bold, Margin = new Thickness(20, 0, 0, 0) }.Apply(x =>
                    {
                        Grid.SetColumn(x, 3);
                        // The Percent text gets a prefix, so 1.25 becomes "% 1.25". The same value
                        // also sets the text colour through ColorConverter.
                        x.SetBinding(Label.TextProperty, new Binding("Percent", stringFormat: "% {0}"));
                        x.SetBinding(Label.TextColorProperty, new Binding("Percent", converter: new ColorConverter()));
                    }));

                    grid.Children.Add(new BoxView { HeightRequest = 1.5, BackgroundColor = Utils.ColorFontBlack, Margin = new Thickness(0, 10, 5, 10), VerticalOptions = LayoutOptions.Center }.Apply(x => Grid.SetColumnSpan(x, 4)));

                    return grid;
                });


                // Because the source is an ObservableCollection, the Clear and Add calls in
                // GetStats remove and create row grids in this stack without rebuilding the table.
                BindableLayout.SetItemsSource(CollView, ToBind);
                BindableLayout.SetItemTemplate(CollView, dataTemplate);
                layout.Children.Add(CollView);
            }
            catch (Exception ex) { Logs.LogException(ex); }
            return layout;
        }
        /// <summary>
        /// Builds the fixed layout first, then adds the tables for Type. The Title argument stays
        /// visible only for type 0 or an unknown type, since types 1 and 2 overwrite the heading
        /// label.
        /// </summary>
        public PageMarketsParity(string Title, int Type)
        {
            try
            {
                this.Type = Type;
                // This is hooked before the page shows, so the IsRefreshing set in OnNavigatedTo
                // reaches RefreshView_Refresh.
                refreshView.Refreshing += RefreshView_Refresh;

                ScrollView scrollView = new ScrollView { VerticalOptions = LayoutOptions.Start };

                // Child order matters: index 0 is the heading label, 1 the chart WebView and 2 the
                // notice stack. The casts below read them by index, so reordering these children
                // breaks them.
                StackLayout stackLayout =
                new StackLayout
                {
                    Children =
                    {
                        new Label { Margin = new Thickness(0,7,0,7), FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, FontFamily = Utils.ProgramFontName,Text = Title },
                        new WebView { Source = new HtmlWebViewSource { Html = Utils.GetTradingView("XU030")}, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest=300,Margin=new Thickness(-3,-3,-3,-8) },
                        new VerticalStackLayout
                        {
                            Children =
                            {
                                  new Label { FontSize = 14,Text = "Veriler 15dk gecikmeli gelmektedir."  }.Apply(x=> { x.HorizontalOptions = LayoutOptions.Center; x.FontFamily = Utils.ProgramFontName;x.TextColor=Utils.ColorFontBlack;x.Margin=new Thickness(0,15,0,5); })
                            }
                        }
                    }

                };
                // Tables are appended to the notice stack after its delay note, so every table
                // sits under that note.
                VerticalStackLayout layers = (VerticalStackLayout)stackLayout.Children[2];
                // Type 0 replaces the initial XU030 chart with USDTTRY, while types 1 and 2 switch
                // to XAUTRY and XAUUSD. An unknown type keeps XU030.
                if (this.Type == 0)
                {
                    layers.Children.Add(AddLayer("Spot", Spot));
                    layers.Children.Add(AddLayer("Kapalı Çarşı", GrandBazaar));
                    layers.Children.Add(AddLayer("Parite", Parite));
                    layers.Children.Add(AddLayer("Türkiye Cumhuriyet Merkez Bankası", Tcmb));
                    ((WebView)stackLayout.Children[1]).Source = new HtmlWebViewSource { Html = Utils.GetTradingView("USDTTRY") };
                }
                else if (this.Type == 1)
                {
                    ((Label)stackLayout.Children[0]).Text = "Altın";
                    layers.Children.Add(AddLayer("Altın", Gold));
                    ((WebView)stackLayout.Children[1]).Source = new HtmlWebViewSource { Html = Utils.GetTradingView("XAUTRY") };
                }
                else if (this.Type == 2)
                {
                    ((Label)stackLayout.Children[0]).Text = "Emtia";
                    layers.Children.Add(AddLayer("Emtia", Emtia));
                    ((WebView)stackLayout.Children[1]).Source = new HtmlWebViewSource { Html = Utils.GetTradingView("XAUUSD") };
                }

                // The nesting is RefreshView, then ScrollView, then the stack, so pull-to-refresh
                // covers the whole scrolled page.
                scrollView.Content = stackLayout;
                refreshView.Content = scrollView;
                Content = refreshView;
            }
            catch (Exception ex) { Logs.LogException(ex); }
        }

        /// <summary>
        /// Each navigation here sets IsRefreshing to true, which makes the RefreshView raise
        /// Refreshing and start a fresh load through RefreshView_Refresh. Returning to the page
        /// therefore reloads it.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try { base.OnNavigatedTo(args); refreshView.IsRefreshing = true; }
            catch (Exception ex) { Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex); }

        }

        private async void RefreshView_Refresh(object sender, EventArgs e)
        {
            // GetStats is awaited, so IsRefreshing is cleared once the figures have been read.
            // Failures inside that task are logged there and never reach this catch.
            try { await GetStats(); refreshView.IsRefreshing = false; }
            catch (Exception ex) { Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex); }
        }
        /// <summary>
        /// Runs the fetch on a task from Task.Factory.StartNew and blocks there on the service call
        /// with .Result, so the wait does not happen on the UI thread. The collection update is
        /// queued with BeginInvokeOnMainThread, so the returned task ends once that update is
        /// queued, not once it has run.
        /// </summary>
        public async Task GetStats()
        {
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Type is read inside the task, but it is set only in the constructor, so it
                    // cannot change between refreshes.
                    if (Type == 0) 
                    {
                        var Stats = service.GetSessionStats().Result;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // A null result leaves the tables as they were. For type 0 each list
                            // is checked on its own, so a missing section keeps its last rows
                            // while the others refresh.
                            if (Stats != null)
                            {
                                if (Stats.Spot != null)
                                {
                                    // Clearing before adding replaces the rows rather than
                                    // appending to them. Duplicate fetched items are kept as
                                    // separate rows.
                                    Spot.Clear();
                                    foreach (var itm in Stats.Spot) { Spot.Add(itm); }
                                }
                                if (Stats.GrandBazaar != null)
                                {
                                    GrandBazaar.Clear();
                                    foreach (var itm in Stats.GrandBazaar) { GrandBazaar.Add(itm); }
                                }
                                if (Stats.Parite != null)
                                {
                                    Parite.Clear();
                                    foreach (var itm in Stats.Parite) { Parite.Add(itm); }
                                }
                                if (Stats.Tcmb != null)
                                {
                                    Tcmb.Clear();
                                    foreach (var itm in Stats.Tcmb) { Tcmb.Add(itm); }
                                }
                            }
                        });
                    }
                    else if (Type == 1)
                    {
                        // Gold and Emtia results are enumerated directly as item lists, unlike the
                        // type 0 result, which holds four separate lists.
                        var Stats = service.GetGoldStats().Result;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (Stats != null)
                            {
                                Gold.Clear();
                                foreach (var itm in Stats) { Gold.Add(itm); }
                            }
                        });
                    }
                    else if (Type == 2)
                    {
                        var Stats = service.GetEmtiaStats().Result;
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (Stats != null)
                            {
                                Emtia.Clear();
                                foreach (var itm in Stats) { Emtia.Add(itm); }
                            }
                        });
                    }
                }
                catch (Exception ex) { Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex); }
            });
        }
    }
}
