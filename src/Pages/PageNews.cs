/*
 * Shows the articles of one category as a wrapped grid of image-and-title cards inside a
 * pull-to-refresh view, and opens an article's detail page when its card is tapped. Navigating to
 * the page starts a load by setting the refresh view refreshing; RefreshView_Refresh then picks
 * GetLastMinutesList or GetNewsList. Each loader first shows a JSON cache file if one exists and
 * then fetches fresh data on a worker thread, rewrites the cache and shows the result again on the
 * main thread. Update merges each list into the bound NewsList by putting newer articles at the
 * top, using tosearch as the list it received last.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Lornezo.Pages;

public class PageNews : PageLayoutMain
{
    /// <summary>
    /// While this flag is false, the ad border stays hidden and topAds is never read.
    /// </summary>
    bool IsAddEnabled = false;
    Border borderAdds;
    WebView webViewAdds;
    ModelAdvertisement topAds;
    /// <summary>
    /// Seconds that must pass after the last fetch before navigating back here loads again.
    /// </summary>
    const int DurationOfReFecth = 30;
    string CategoryId;

    /// <summary>
    /// Bound to the card layout, so it is changed only on the main thread: directly by the loaders
    /// or through BeginInvokeOnMainThread.
    /// </summary>
    ObservableCollection<ModelArticle> NewsList = [];
    /// <summary>
    /// Scratch buffer that Update refills with the articles found ahead of the previous first
    /// article.
    /// </summary>
    ObservableCollection<ModelArticle> toadd = new ObservableCollection<ModelArticle>();
    /// <summary>
    /// Copy of the last non-empty article list Update received; its first Id marks where the
    /// articles already shown begin.
    /// </summary>
    List<ModelArticle> tosearch = [];


    ServiceNews service = new ServiceNews();
    RefreshView refreshView = new RefreshView();
    /// <summary>
    /// Starts 60 seconds in the past, so the first navigation always passes the 30-second check and
    /// loads.
    /// </summary>
    DateTime TimeOfFetch = DateTime.Now.AddSeconds(-60);

    public PageNews(string Title,string Id)
    {
        try
        {
            CategoryId = Id;

            // Used as each card's WidthRequest; the flex basis below sets the actual share of the
            // row.
            double Width = Utils.GetMultiplier((int)DeviceDisplay.MainDisplayInfo.Width);
            ScrollView scrollView = new()
            {
                VerticalOptions = LayoutOptions.Start
            };

            var pageGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star}
                }
            };

            borderAdds = new()
            {
                BackgroundColor = Utils.ColorBackGroundAll,
                Stroke = Utils.ColorBackGroundAll,
                IsVisible = IsAddEnabled
            };

            webViewAdds = new()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // The ad URL is assigned only when ads are enabled.
            if (IsAddEnabled) { 
                webViewAdds.Source = new UrlWebViewSource() { Url = topAds.iframe_url};
            }
                
            borderAdds.Content = webViewAdds;
            Grid.SetRow(borderAdds, 0);
            pageGrid.Children.Add(borderAdds);

            //data viewer for carousel

            FlexLayout listView = new()
            {
                AlignContent = FlexAlignContent.Center,
                AlignItems = FlexAlignItems.Start,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.End,
                Wrap = FlexWrap.Wrap
            };
            // Each article added to NewsList becomes a card, created from the template below.
            BindableLayout.SetItemsSource(listView, NewsList);

            DataTemplate template = new(() =>
            {
                var border = new Border()
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    HeightRequest = 180,
                    WidthRequest = Width,
                    StrokeThickness = 0,

                };
                // A relative basis of 0.5 gives each card half the row, so with Wrap set, two
                // cards fit on each line.
                FlexLayout.SetBasis(border, new FlexBasis(0.5f, true));

                // Each card gets its own recognizer, and the card's BindingContext is its article,
                // which Tap_Tapped reads back.
                var tap = new TapGestureRecognizer();
                tap.Tapped += Tap_Tapped;
                border.GestureRecognizers.Add(tap);

                var grid = new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(120)},
                        new RowDefinition {Height = GridLength.Star}
                    },

                    ColumnDefinitions =
                    {
                        new ColumnDefinition{Width = GridLength.Star},
                    }
                };

                var image = new Image()
                {
                        Margin = new Thickness(0),
                        Aspect = Aspect.Fill
                    
                };
                UriImageSource source = new()
                {
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(1, 0, 0, 0)
                };
                image.Source  = source;
                // Binds to the article's Image property.
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 0);
                grid.Children.Add(image);


                var label = new Label
                {
                    Margin =  new Thickness(0, 5, 5, 0),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 3,
                    FontFamily = Utils.ProgramFontName,

                    
                };
                label.SetBinding(Label.TextProperty, "Title");
                Grid.SetRow(label, 1);
                grid.Children.Add(label);

                border.Content = grid;
                return border;
            });
            BindableLayout.SetItemTemplate(listView, template);
            Grid.SetRow(listView, 1);
            pageGrid.Children.Add(listView);
            // Every load, including the one started from OnNavigatedTo, runs through this handler.
            refreshView.Refreshing += RefreshView_Refresh;
            scrollView.Content = pageGrid;
            refreshView.Content = scrollView;
            PageTitle.Text = Utils.ToUpper(Title);
            PageMain.Children.Add(refreshView);
            Content = Full;
        }
        catch (Exception ex)
        {
            // Errors are logged under the class name, and the page keeps whatever was built before
            // the failure.
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Picks the loader from the category id and awaits it, so the spinner is cleared once the
    /// load has finished.
    /// </summary>
    private async void RefreshView_Refresh(object sender, EventArgs e)
    {
        try
        {
            // The id "lastminute" selects the last-minute feed and its own cache file; any other
            // id is loaded as a category.
            if(CategoryId == "lastminute")
            {
                await GetLastMinutesList();
            }
            else
            {
                await GetNewsList();
            }
            
            // The loaders catch their own exceptions, so the spinner is cleared here even when a
            // load fails.
            refreshView.IsRefreshing = false;
        }
        catch (Exception ex) {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    protected async override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try {
            base.OnNavigatedTo(args);
            // Example: on the first visit TimeOfFetch is 60 seconds old, 60 > 30, so it loads;
            // coming back 10 seconds after a fetch skips the load.
            if ((DateTime.Now - TimeOfFetch).TotalSeconds > DurationOfReFecth)
            {
                // Setting IsRefreshing to true shows the spinner and makes the RefreshView raise
                // Refreshing, which calls RefreshView_Refresh.
                refreshView.IsRefreshing = true;
                GetAdvertisements();
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Waits for the detail request off the main thread before pushing the page, so the page opens
    /// once the article has arrived.
    /// </summary>
    public async Task GetNewsDetails(ModelArticle Article)
    {
        try
        {
            PageNewsDetails pageDetails = new PageNewsDetails(await Task.Run(() => service.GetArticleDetailsById(Article.Id)));
            await Application.Current.MainPage.Navigation.PushAsync(pageDetails);
        }
        catch(Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetNewsList()
    {
        try
        {
            bool Refetched = false;
            // Each category has its own cache file, named after its id.
            string DataPath = Path.Combine(FileSystem.AppDataDirectory, CategoryId + ".json");
            List<ModelArticle> mainNews;
            // A cached list is shown at once and then replaced by a fresh fetch. Without a cache
            // file, the fetched list is shown and cached, and Refetched skips the second fetch.
            if (File.Exists(DataPath))
            {
                mainNews = service.GetArticlesFromCache(DataPath);
            }
            else
            {
                mainNews = await Task.Run(() => service.GetArticlesByCategory(CategoryId));
                service.WriteArticlesToCache(mainNews, DataPath);
                Refetched = true;
            }
            // Set before the fresh background fetch finishes, so the 30-second window counts from
            // when the first list was shown.
            TimeOfFetch = DateTime.Now;
            
            Update(mainNews);
            if (!Refetched)
            {
                // The blocking .Result runs on a worker thread. The merge is sent to the main
                // thread because NewsList is bound to the UI.
                await Task.Run(() => {
                    mainNews = service.GetArticlesByCategory(CategoryId).Result;
                    service.WriteArticlesToCache(mainNews, DataPath);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Update(mainNews);
                    });
                });
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetLastMinutesList()
    {
        try
        {
            bool Refetched = false;
            // Unlike category files, this cache name is fixed and does not depend on CategoryId.
            string DataPath = Path.Combine(FileSystem.AppDataDirectory, "lastminute.json");
            List<ModelArticle> mainNews;
            if (File.Exists(DataPath))
            {
                mainNews = service.GetArticlesFromCache(DataPath);
            }
            else
            {
                mainNews = await Task.Run(() => service.GetArticlesLastMinute(0,20));
                // A null or empty result is not cached and leaves Refetched false, so the
                // background fetch below runs as well.
                if(mainNews != null && mainNews.Any())
                {
                    service.WriteArticlesToCache(mainNews, DataPath);
                    Refetched = true;
                }
                
            }
            TimeOfFetch = DateTime.Now;
            
            Update(mainNews);
            if (!Refetched)
            {
                await Task.Run(() => {
                    mainNews = service.GetArticlesLastMinute(0, 20).Result;
                    // An empty or null background result leaves both the cache and the shown list
                    // untouched.
                    if (mainNews != null && mainNews.Any())
                    {
                        service.WriteArticlesToCache(mainNews, DataPath);
                        MainThread.BeginInvokeOnMainThread(() => {
                            Update(mainNews);
                        });
                    }
                });
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Appends the articles in their given order, and each Add updates the bound layout.
    /// </summary>
    void AddItems(List<ModelArticle> News)
    {
        try{
            foreach ( var item in News)
            {
                NewsList.Add(item);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    void Update(List<ModelArticle> News)
    {
        try
        {
            // On the first load, or when either list is empty, everything is appended and becomes
            // the new reference list; an empty result keeps the reference list it had.
            if (News.Count == 0 || tosearch.Count == 0)
            {
                AddItems(News);
                if (News.Count > 0) tosearch = News.ToList();
            }
            else if (News[0].Id != tosearch[0].Id) 
            {
                toadd.Clear();
                toadd.Add(News[0]);
                // Example: shown [C,B,A] and News [E,D,C,B,A]. E is taken first, then D, and the
                // loop stops at C, so toadd is [E,D]. If C is missing from News, every article is
                // taken.
                for (int i = 1; i < News.Count; i++)
                {
                    if (News[i].Id == tosearch[0].Id)
                    {
                        break;
                    }
                    toadd.Add(News[i]);
                    
                }
                // Inserting at index 0 in reverse order keeps the new articles in their original
                // order: D goes in first, then E above it, giving [E,D,C,B,A].
                for(int i = toadd.Count-1; i >= 0; i--)
                {
                    NewsList.Insert(0, toadd[i]);
                    // Pauses 20 ms between inserts, holding the calling thread, which here is the
                    // main thread.
                    Thread.Sleep(20);
                }
                // The full new list becomes the reference, including articles that were never
                // inserted because they matched older ones.
                tosearch = News.ToList();
            }
        }
        catch (Exception ex)
        {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetAdvertisements()
    {
    }

    void Tap_Tapped(object sender, TappedEventArgs e)
    {
        // The sender is the tapped card, and its BindingContext is the article set by the layout.
        ModelArticle? article = (sender as View)?.BindingContext as ModelArticle;
        if (article != null)
        {
            // Not awaited. GetNewsDetails logs its own failures.
            GetNewsDetails(article);
        }
    }
}
