/*
 * Shows a page of market index quotes: a title, an embedded chart, a delay notice and a list of
 * index rows that reloads on pull and on every navigation to the page. The constructor builds the
 * whole view tree in code and binds a VerticalStackLayout to the Indexes collection through a row
 * template. Setting IsRefreshing on the RefreshView raises Refreshing, which runs
 * RefreshView_Refresh. That handler awaits GetStats, which fetches from ServiceIndex on a
 * background task and then replaces the collection's contents on the main thread. Errors at each
 * stage are logged and not rethrown.
 */
using Lornezo.Services;
using System.Collections.ObjectModel;

namespace Lornezo.Pages
{
    public class PageMarketsIndex : ContentPage
    {
        #region ObservableCollections

        /// <summary>
        /// Backing list for the rows; GetStats changes it only on the main thread, and the
        /// BindableLayout adds or removes a row view for each change.
        /// </summary>
        ObservableCollection<Models.ModelIndex> Indexes = new ObservableCollection<Models.ModelIndex>();

        #endregion ObservableCollections

        #region Objects

        /// <summary>
        /// Source of the rows; GetStats calls its GetSessionStats.
        /// </summary>
        ServiceIndex service = new ServiceIndex();

        #endregion Objects

        #region RefreshView

        /// <summary>
        /// Kept as a field because OnNavigatedTo and RefreshView_Refresh both set its IsRefreshing
        /// flag to start and stop a load.
        /// </summary>
        RefreshView refreshView = new RefreshView();

        #endregion RefreshView

        #region Header

        public PageMarketsIndex(string Title)
        {
            // Any exception while building the view is only logged; since Content is assigned at
            // the very end, a failure here leaves the page empty.
            try
            {
                // Font size for every row label: 14 by default, and 13 on iOS when the device
                // model string contains iPhone14.
                int FSize = 14;
                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Model.Contains("iPhone14"))
                {
                    FSize = 13;
                }

                // Subscribed before anything sets IsRefreshing, so the first load started from
                // OnNavigatedTo reaches this handler.
                refreshView.Refreshing += RefreshView_Refresh;

                #region BindableLayout

                VerticalStackLayout indexList = new VerticalStackLayout()
                {
                    Margin = new Thickness(5,0,0,0),
                };

                // Built once per item in Indexes; FSize is captured by the closure, so every row
                // uses the size chosen above.
                DataTemplate indexTemplate = new DataTemplate(() =>
                {
                    // Three equal columns and four rows: row 0 is 24 units high for the name, rows
                    // 1 and 2 hold three values each, and row 3 holds the separator.
                    Grid grid = new Grid()
                    {
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(){ Width = GridLength.Star},
                            new ColumnDefinition(){ Width = GridLength.Star},
                            new ColumnDefinition(){ Width = GridLength.Star},
                        },
                        RowDefinitions =
                        {
                            new RowDefinition(){Height = new GridLength(24)},
                            new RowDefinition(){Height = GridLength.Star},
                            new RowDefinition(){Height = GridLength.Star},
                            new RowDefinition(){Height = GridLength.Star},
                        },
                    };

                    #region Components

                    Label name = new Label
                    {
                        VerticalOptions= LayoutOptions.End,
                        FontAttributes =FontAttributes.Bold,
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    // Spans all three columns so a long name is not cut off at the first column.
                    Grid.SetColumnSpan(name, 3);
                    Grid.SetColumn(name, 0);
                    Grid.SetRow(name, 0);
                    // Bindings go by property name on ModelIndex; a misspelled name leaves the
                    // label empty instead of raising an error.
                    name.SetBinding(Label.TextProperty, "Name");
                    grid.Children.Add(name);

                    Label symbol = new Label
                    {
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(symbol, 0);
                    Grid.SetRow(symbol, 1);
                    symbol.SetBinding(Label.TextProperty, "Symbol");
                    grid.Children.Add(symbol);

                    Label price = new Label
                    {
                        Margin = new Thickness(20,0,0,0),
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(price, 1);
                    Grid.SetRow(price, 1);
                    price.SetBinding(Label.TextProperty, "Price");
                    grid.Children.Add(price);

                    Label percent = new Label
                    {
                        Margin = new Thickness(40,0,0,0),
                        FontAttributes =FontAttributes.Bold,
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(percent, 2);
                    Grid.SetRow(percent, 1);
                    // Shows the value after a percent sign, e.g. a Percent of 1.25 is displayed as
                    // "% 1.25".
                    percent.SetBinding(Label.TextProperty, new Binding("Percent", stringFormat: "% {0}"));
                    // Text color comes from ColorConverter applied to the same Percent value.
                    percent.SetBinding(Label.TextColorProperty, new Binding("Percent", converter: new Engines.ColorConverter()));
                    grid.Children.Add(percent);

                    Label highest = new Label
                    {
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(highest, 0);
                    Grid.SetRow(highest, 2);
                    highest.SetBinding(Label.TextProperty, "Highest");
                    grid.Children.Add(highest);

                    Label lowest = new Label
                    {
                        Margin = new Thickness(20,0,0,0),
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(lowest, 1);
                    Grid.SetRow(lowest, 2);
                    lowest.SetBinding(Label.TextProperty, "Lowest");
                    grid.Children.Add(lowest);

                    Label time = new Label
                    {
                        Margin = new Thickness(40,0,0,0),
                        FontFamily = Engines.Utils.ProgramFontName,
                        FontSize = FSize
                    };
                    Grid.SetColumn(time, 2);
                    Grid.SetRow(time, 2);
                    time.SetBinding(Label.TextProperty, "Time");
                    grid.Children.Add(time);

                    // A 1.5-unit-high bar spanning the last row, separating one index from the
                    // next.
                    BoxView separator = new BoxView
                    {
                        HeightRequest = 1.5,
                        BackgroundColor = Engines.Utils.ColorFontBlack,
                        Margin = new Thickness(0,10,5,10),
                        VerticalOptions = LayoutOptions.Center
                    };
                    Grid.SetColumnSpan(separator, 3);
                    Grid.SetRow(separator, 3);
                    grid.Children.Add(separator);

                    #endregion Components

                    return grid;
                });

                // Linking the layout to the ObservableCollection makes the row views follow
                // additions, removals and clears without further code.
                BindableLayout.SetItemsSource(indexList, Indexes);
                BindableLayout.SetItemTemplate(indexList, indexTemplate);

                #endregion BindableLayout

                // Page order from top to bottom: title, chart, delay notice, then the index list;
                // the ScrollView lets the list extend past the screen.
                ScrollView scrollView = new ScrollView()
                {
                    VerticalOptions = LayoutOptions.Start,
                    Content = new StackLayout()
                    {
                        Children =
                        {
                            #region Title

                            new Label()
                            {
                                Margin = new Thickness(0,7,0,7),
                                FontSize = 18,
                                FontAttributes = FontAttributes.Bold,
                                HorizontalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions= LayoutOptions.Center,
                                FontFamily = Engines.Utils.ProgramFontName,
                                Text = Title,
                            },

                            #endregion Title

                            #region Webview

                            new WebView()
                            {
                                Source = new HtmlWebViewSource()
                                {
                                    Html =Engines.Utils.GetTradingView("XU030"),
                                },
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 300,
                                Margin = new Thickness(-3,-3,-3,-8),
                            },
                            new Label()
                            {
                                FontSize = 14,
                                HorizontalOptions = LayoutOptions.Center,
                                FontFamily = Engines.Utils.ProgramFontName,
                                TextColor = Engines.Utils.ColorFontBlack,
                                Margin = new Thickness(0,15,0,5),
                                Text = "Veriler 15dk gecikmeli gelmektedir."
                            },

                            #endregion Webview

                            indexList
                        }
                    }
                };

                // The RefreshView holds the ScrollView, so pulling down at the top of the scroll
                // starts a refresh.
                refreshView.Content = scrollView;
                Content = refreshView;
            }
            catch (Exception Error)
            {
                Engines.Logs.LogException(Error);
            }
        }
        #endregion Header
        /// <summary>
        /// Every arrival at the page, not only the first, reloads the data.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try
            {
                base.OnNavigatedTo(args);
                // Setting the flag to true raises Refreshing, which runs RefreshView_Refresh while
                // the spinner is shown.
                refreshView.IsRefreshing = true;
            }
            catch (Exception Error)
            {
                Engines.Logs.LogException(
               System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
               Error
             );
            }
        }

        /// <summary>
        /// GetStats is awaited, so the spinner stops once the data has been read; exceptions
        /// inside GetStats are caught there, not here.
        /// </summary>
        private async void RefreshView_Refresh(object sender, EventArgs e)
        {
            try
            {
                await GetStats();
                // Reached whether or not the fetch failed, because GetStats logs its own errors,
                // so the spinner always stops.
                refreshView.IsRefreshing = false;
            }
            catch (Exception Error)
            {
                Engines.Logs.LogException(
               System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
               Error
             );
            }
        }

        public async Task GetStats()
        {
            // The service call runs on a worker task, so blocking on its result does not freeze
            // the UI thread.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // .Result blocks this worker until the request finishes; a failure surfaces
                    // here as an AggregateException and goes to the catch below.
                    List<Models.ModelIndex> Stats = service.GetSessionStats().Result;
                    // Indexes is bound to visible views, so it is changed only on the main thread;
                    // the update is queued and not awaited, so GetStats can finish before the rows
                    // change.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A null result keeps the rows already shown instead of clearing them.
                        if (Stats != null)
                        {
                            // Replaces the list wholesale: one reset notification, then one add
                            // notification per item, e.g. 5 items raise 6 change events.
                            Indexes.Clear();
                            foreach (Models.ModelIndex item in Stats)
                            {
                                Indexes.Add(item);
                            }
                        }
                    });
                }
                catch (Exception Error)
                {
                    Engines.Logs.LogException(
                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                Error
              );
                }
            });
        }
    }
}
