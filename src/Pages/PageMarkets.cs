/*
 * Builds a market summary page with an embedded chart, a notice label, four navigation buttons and
 * three ranked lists, all inside a pull-to-refresh scroll view. Each list is bound to one of the
 * page's observable collections, so the page only has to refill those collections to redraw the
 * rows. Arriving at the page turns refreshing on, which raises the Refreshing handler. That
 * handler starts GetStats, which fetches session statistics on a worker thread and copies at most
 * ten entries per list back on the main thread.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Lornezo.Models;
using Lornezo.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Lornezo.Engines;
using Colors = Microsoft.Maui.Graphics.Colors;
using Microsoft.Maui.ApplicationModel;
using System;
using Application = Microsoft.Maui.Controls.Application;
using Binding = Microsoft.Maui.Controls.Binding;
using Grid = Microsoft.Maui.Controls.Grid;
using HorizontalAlignment = Microsoft.Maui.Controls.LayoutOptions;
using Layout = Microsoft.Maui.Controls.Layout;
using StackLayout = Microsoft.Maui.Controls.VerticalStackLayout;
using VerticalAlignment = Microsoft.Maui.Controls.LayoutOptions;
using Style = Microsoft.Maui.Controls.Style;
using Color = Microsoft.Maui.Graphics.Color;

namespace Lornezo.Pages
{
    public partial class PageMarkets : PageLayoutMain
    {
        /// <summary>
        /// Backing collections for the rising, falling and most-traded lists. AddLayer binds each
        /// one to a layout, and GetStats clears and refills them, so these same instances must be
        /// kept for the bindings to keep working.
        /// </summary>
        ObservableCollection<ModelSessionStats> TopInc = new();
        ObservableCollection<ModelSessionStats> TopDec = new();
        ObservableCollection<ModelSessionStats> TopTra = new();
        ServiceSessionStats service = new ServiceSessionStats();
        /// <summary>
        /// Kept as a field because OnNavigatedTo and the refresh handler both change IsRefreshing
        /// on it after the constructor has run.
        /// </summary>
        RefreshView refreshView = new RefreshView();

        public PageMarkets(string Title)
        {
            try
            {
                // Subscribed first so that any later change of IsRefreshing to true, from
                // navigation or a pull gesture, reaches RefreshView_Refresh.
                refreshView.Refreshing += RefreshView_Refresh;
                ScrollView scrollView = new ScrollView { VerticalOptions = LayoutOptions.Start };
                StackLayout content = new StackLayout();

                // The chart is raw HTML produced by Utils.GetTradingView for the given symbol; the
                // negative margins pull it slightly past its container's edges.
                WebView myWebView = new WebView
                {
                    Source = new HtmlWebViewSource { Html = Utils.GetTradingView("XU100") },
                    VerticalOptions = HorizontalAlignment.FillAndExpand,
                    HorizontalOptions = HorizontalAlignment.FillAndExpand,
                    HeightRequest = 300,
                    Margin = new Thickness(-3, -3, -3, -8)
                };
                content.Children.Add(myWebView);
                Label lbl = new Label { HorizontalOptions = HorizontalAlignment.Center, FontSize = 14, FontFamily = Utils.ProgramFontName, TextColor = Utils.ColorFontBlack, Margin = new Thickness(0, 15, 0, 5), Text = "Veriler 15dk gecikmeli gelmektedir." };
                content.Children.Add(lbl);
                var buttonGrid = new Grid
                {
                    Margin = new Thickness(0, 20, 0, 20),
                    RowDefinitions =
                    {
                        new() { Height = GridLength.Auto },
                        new() { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new() { Width = GridLength.Star },
                        new() { Width = GridLength.Star },
                        new() { Width = GridLength.Star },
                        new() { Width = GridLength.Star }
                    }
                };
                // All four buttons sit in row 0, one per star column, so each takes a quarter of
                // the width; the second row definition holds no button.
                buttonGrid.Children.Add(AddButton("Endeksler", 0, 0, BtnIndex_Clicked));
                buttonGrid.Children.Add(AddButton("Pariteler", 0, 1, BtnParity_Clicked));
                buttonGrid.Children.Add(AddButton("Altın", 0, 2, BtnGold_Clicked));
                buttonGrid.Children.Add(AddButton("Emtia", 0, 3, BtnEmtia_Clicked));
                content.Children.Add(buttonGrid);
                content.Children.Add(AddLayer("En Çok Yükselenler", TopInc, Utils.ColorPositive));
                content.Children.Add(AddLayer("En Çok Düşenler", TopDec, Utils.ColorNegative));
                content.Children.Add(AddLayer("En Çok İşlem Görenler", TopTra, Utils.ColorFontBlack));
                scrollView.Content = content;
                // The RefreshView wraps the ScrollView, so pulling down at the top of the scrolled
                // content triggers a refresh.
                refreshView.Content = scrollView;
                PageMain.Children.Add(refreshView);
                PageTitle.Text = Title;
                // PageMain and Full come from PageLayoutMain; the refresh view goes into PageMain
                // and the page then displays Full.
                Content = Full;
            }
            catch (Exception ex)
            {
                Logs.LogException(ex);
            }
        }

        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try
            {
                base.OnNavigatedTo(args);
                // Setting IsRefreshing to true raises Refreshing, so every visit to the page loads
                // fresh statistics through RefreshView_Refresh.
                refreshView.IsRefreshing = true;
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        void RefreshView_Refresh(object sender, EventArgs e)
        {
            try
            {
                // GetStats is started but not awaited, so the spinner is cleared on the next line
                // right away, not when the data arrives. Exceptions from the unawaited task do not
                // reach this catch.
                _ = GetStats();
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        public async Task GetStats()
        {
            // Runs on a thread-pool thread, so blocking on Result below does not freeze the UI
            // thread.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Blocks this worker until the service returns; a failed call surfaces here as
                    // an AggregateException and is logged by the catch below. A null result leaves
                    // all three lists unchanged.
                    var Stats = service.GetSessionStats().Result;
                    if (Stats != null)
                    {
                        // The collections are bound to UI layouts, so clearing and adding must
                        // happen on the main thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Each list shows at most ten entries: with 25 rising items ItemCount
                            // stays 10, with 7 it drops to 7, and an empty list leaves only the
                            // clear. A null list is skipped entirely and keeps its previous
                            // contents.
                            int ItemCount = 10;
                            if (Stats.Increasing != null)
                            {
                                TopInc.Clear();
                                if (Stats.Increasing.Count < 10) ItemCount = Stats.Increasing.Count;
                                for (int i = 0; i < ItemCount; i++)
                                {
                                    TopInc.Add(Stats.Increasing[i]);
                                }
                            }
                            if (Stats.Decreasing != null)
                            {
                                TopDec.Clear();
                                // Reset because the previous list may have lowered ItemCount below
                                // ten.
                                ItemCount = 10;
                                if (Stats.Decreasing.Count < 10) ItemCount = Stats.Decreasing.Count;
                                for (int i = 0; i < ItemCount; i++)
                                {
                                    TopDec.Add(Stats.Decreasing[i]);
                                }
                            }
                            if (Stats.MostTraded != null)
                            {
                                TopTra.Clear();
                                ItemCount = 10;
                                if (Stats.MostTraded.Count < 10) ItemCount = Stats.MostTraded.Count;
                                for (int i = 0; i < ItemCount; i++)
                                {
                                    TopTra.Add(Stats.MostTraded[i]);
                                }
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
                }
            });
        }
    }
}
