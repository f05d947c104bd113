/*
 * Shows the user's saved favourite articles as a list of cards and reloads them from
 * ServiceFavorite whenever the page's RefreshView refreshes. When none are saved, it shows a fixed
 * HTML notice instead. The constructor builds the layout once and binds the card stack to
 * ArticleList, so every later Add, Remove or Clear on that collection redraws the cards.
 * OnNavigatedTo starts a refresh, and the favourites read in GetArticles are kept in readarticles,
 * which SaveText and the detail page's close handler edit and write back. Tapping a card opens
 * PageNewsDetails through GetArticleDetail.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using static System.Net.Mime.MediaTypeNames;
using Font = Microsoft.Maui.Font;
using GestureRecognizer = Microsoft.Maui.Controls.GestureRecognizer;
using Grid = Microsoft.Maui.Controls.Grid;
using Label = Microsoft.Maui.Controls.Label;
using ScrollView = Microsoft.Maui.Controls.ScrollView;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using VerticalStackLayout = Microsoft.Maui.Controls.VerticalStackLayout;
using Application = Microsoft.Maui.Controls.Application;
using Browser = Microsoft.Maui.ApplicationModel.Browser;
using DeviceDisplay = Microsoft.Maui.Devices.DeviceDisplay;
using DeviceInfo = Microsoft.Maui.Devices.DeviceInfo;
using Vector2 = System.Numerics.Vector2;
using System.Collections.ObjectModel;

namespace Lornezo.Pages;


public class PageMyWorld : PageLayoutMain
{
    /// <summary>
    /// Favourites last read by GetArticles; null until that first read has run. It holds the same
    /// instances that ReplaceItems puts into ArticleList, and it is the list written back by
    /// WriteFavorites.
    /// </summary>
    List<ModelArticle> readarticles;
    /// <summary>
    /// Items source of the card stack; bound once in the constructor, so it must be changed in
    /// place and never reassigned.
    /// </summary>
    private ObservableCollection<ModelArticle> ArticleList = new ObservableCollection<ModelArticle>();
    /// <summary>
    /// Accumulates the new leading items that Update inserts at the top of the list.
    /// </summary>
    private ObservableCollection<ModelArticle> toadd = new ObservableCollection<ModelArticle>();
    /// <summary>
    /// Snapshot of the list Update last saw; its first item's Id marks where the previously shown
    /// items begin.
    /// </summary>
    private List<ModelArticle> tosearch = new List<ModelArticle>();
    /// <summary>
    /// Read in the constructor to decide whether the ad border is shown and whether the ad web view
    /// gets a source; topAds must be set whenever this is true.
    /// </summary>
    private bool IsAddEnabled;
    /// <summary>
    /// Supplies iframe_url for the ad web view and link for the ad tap handler.
    /// </summary>
    private ModelAdvertisement topAds;

    readonly ServiceNews service = new ServiceNews();

    readonly ServiceFavorite serviceFavorites = new ServiceFavorite();

    private Border borderAds;
    private Border borderWarning;
    private WebView webViewAds;
    /// <summary>
    /// Wraps the whole scroll view; its Refreshing event is what reloads the favourites.
    /// </summary>
    readonly RefreshView refreshView = new RefreshView();


    public PageMyWorld()
    {
        try
        {
            refreshView.Refreshing += RefreshView_Refresh;

            ScrollView ScrollMain = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start
            };

            // Row 0 holds the ad, row 1 takes the remaining height and is shared by the card stack
            // and the notice, and row 2 sizes to its content.
            Grid Container = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            borderAds = new Border
            {
                BackgroundColor = Utils.ColorBackGroundAll,
                Stroke = Utils.ColorBackGroundAll,
                
            };
            borderAds.IsVisible = IsAddEnabled;

            // InputTransparent lets taps pass through the web content to the border's tap
            // recognizer.
            webViewAds = new Microsoft.Maui.Controls.WebView { HorizontalOptions = LayoutOptions.Fill,  VerticalOptions = LayoutOptions.Fill, InputTransparent = true };
            if (IsAddEnabled)
            {
                webViewAds.Source = new UrlWebViewSource { Url = topAds.iframe_url };
            }

            TapGestureRecognizer tapGestureRecognizerAds = new TapGestureRecognizer();
            // GoToAdsLink catches and logs its own exceptions, so the discarded task cannot fault
            // silently here.
            tapGestureRecognizerAds.Tapped += (sender, e) =>
            {
                GoToAdsLink(topAds.link);
            };
            borderAds.GestureRecognizers.Add(tapGestureRecognizerAds);
            borderAds.Content = webViewAds;
            Grid.SetRow(borderAds, 0);
            Container.Children.Add(borderAds);

            VerticalStackLayout Articles = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };

            // The template is called once per item, with the ModelArticle as the card's
            // BindingContext, so the string bindings below resolve against its Color, Title,
            // Summary and PublishDate.
            DataTemplate articleTemplate = new DataTemplate(() =>
            {
                Border BorderMain = new Border
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    Stroke = Utils.ColorBackGroundAll,
                    StrokeThickness = 0
                };
                BorderMain.SetBinding(Border.BackgroundColorProperty, new Binding("Color"));

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += tapGestureRecognizer_Tapped;
                BorderMain.GestureRecognizers.Add(tapGestureRecognizer);

                // The fixed rows make each card 40+100+25+3 plus three 10-unit gaps, which is 198
                // units tall.
                Grid GridMainArticle = new Grid
                {

                    RowSpacing = 10,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(100) },
                        new RowDefinition { Height = new GridLength(25) },
                        new RowDefinition { Height = new GridLength(3) }
                    }
                };


                Label LabelTitle = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    FontSize = 17,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = "GuardianSansBold",
                    LineHeight = 1.2,
                    TextColor = Utils.ColorFontBlack,
                    HeightRequest = 50
                };
                LabelTitle.SetBinding(Label.TextProperty, "Title");
                Grid.SetRow(LabelTitle, 0);
                GridMainArticle.Children.Add(LabelTitle);

                Label LabelSummary = new Label
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    FontSize = 16,
                    MaxLines = 5,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = Utils.ProgramFontName,
                    TextColor = Utils.ColorFontBlack,
                    LineHeight = 1.1,
                    HeightRequest = 120
                };

                LabelSummary.SetBinding(Label.TextProperty, "Summary");
                SemanticProperties.SetHint(LabelSummary, "Justify");
                Grid.SetRow(LabelSummary, 1);
                GridMainArticle.Children.Add(LabelSummary);

                Label LabelPublishDate = new Label
                {
                    Margin = new Thickness(5, 10, 5, 0),
                    FontSize = 14,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = Utils.ProgramFontName,
                    TextColor = Utils.ColorFontBlack
                };
                LabelPublishDate.SetBinding(Label.TextProperty, "PublishDate");
                Grid.SetRow(LabelPublishDate, 2);
                GridMainArticle.Children.Add(LabelPublishDate);

                // Shares row 2 with the publish date, aligned to the right edge; ZIndex 10 draws
                // it above the date label.
                Border borderRemove = new Border
                {
                    HeightRequest = 28,
                    WidthRequest = 28,                 
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    StrokeThickness = 0,
                    ZIndex = 10
                };

                ImageButton imageButtonRemove = new ImageButton
                {
                    Source = "d_favoriteblack.png",
                    Margin = new Thickness(0, -3, 5, 0),
                    ZIndex = 10
                };

                // The parameter is the whole article, because CommandParameter is bound to "."
                // below; SaveText then removes that article from the favourites.
                imageButtonRemove.Command = new Command<ModelArticle>(clickedItem =>
                {
                    SaveText(clickedItem);
                });
                borderRemove.Content = imageButtonRemove;
                imageButtonRemove.SetBinding(ImageButton.CommandParameterProperty, ".");
                Grid.SetRow(borderRemove, 2);
                GridMainArticle.Children.Add(borderRemove);

                // One-unit separator pinned to the bottom of the 3-unit row 3.
                BoxView LineBlack = new BoxView
                {
                    HeightRequest = 1,
                    BackgroundColor = Utils.ColorFontBlack,
                    Margin = new Thickness(5, -3, 5, 0),
                    VerticalOptions = LayoutOptions.End
                };

                Grid.SetRow(LineBlack, 3);
                GridMainArticle.Children.Add(LineBlack);

                BorderMain.Content = GridMainArticle;
                return BorderMain;
            });



            // ArticleList is an ObservableCollection, so the layout rebuilds cards from its change
            // notifications.
            BindableLayout.SetItemTemplate(Articles, articleTemplate);
            BindableLayout.SetItemsSource(Articles, ArticleList);
            Grid.SetRow(Articles, 1);
            Container.Children.Add(Articles);

            // Placed in row 1 over the card stack; GetArticles and SaveText switch its visibility
            // so that it shows only when there are no favourites. It stays visible until the first
            // load hides it.
            borderWarning = new Border
            {
                Margin = new Thickness(10, 10, 10, 10),
                Stroke = Utils.ColorFontBlack,
                StrokeThickness = 2,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(6)
                },
                VerticalOptions = LayoutOptions.Start
            };


            string html = @"<p>Size özel bir Dünya artık elinizin altında...</p><p>Uygulamamızda yer alan; beğendiğiniz, seçtiğiniz, sonradan okumak istediğiniz tüm içerikleri 'Dünya'm sekmesine yollayabilir, istediğiniz kişilerle kolayca paylaşabilir, istediğiniz zaman tekrar tekrar okuyabilirsiniz.</p><p>Size özel bir Dünya'ya hoş geldiniz...</p>";


            var htmlSource = new HtmlWebViewSource();
            // Utils.ColorBackGroundAllStr is placed right after '#', so it must be bare hex digits
            // for the notice to match the page background.
            htmlSource.Html = "<html><body  style=\"text-align: justify; background-color:#" + Utils.ColorBackGroundAllStr + "\">" + html + "</body></html>";

            // Disabled so the notice takes no touch input.
            WebView webView = new WebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                Source = htmlSource,
                IsEnabled = false,
                Margin = new Thickness(10, 10, 10, 10),
                VerticalOptions = LayoutOptions.Center
            };
            SemanticProperties.SetHint(webView, "ScrollDisable");
            borderWarning.Content = webView;
            Grid.SetRow(borderWarning, 1);
            Container.Children.Add(borderWarning);

            ScrollMain.Content = Container;
            refreshView.Content = ScrollMain;
            // PageMain, PageTitle and Full come from PageLayoutMain; the refresh view goes into
            // the base layout, and Full becomes the page content.
            PageMain.Children.Add(refreshView);
            PageTitle.Text = "BENİM DÜNYA'M";
            Content = Full;
        }
        catch (Exception ex)
        {
            // A failure while building is only logged, so the page can open with a partly built
            // layout.
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Loads the full article and pushes a details page. When that page closes, the favourite state
    /// it reports is synced back into readarticles and the stored file.
    /// </summary>
    public async Task GetNewsDetails(ModelArticle Article, Color Selected, Color BackGround)
    {
        try
        {

            // The details are waited for off the main thread before the page is built; a failure
            // surfaces as an exception caught below, and the page is then not opened.
            ModelNews resultNews = await Task.Run(() => service.GetArticleDetailsById(Article.Id));
            // Carries the current favourite flag over, so the details page opens showing whether
            // the article is already saved.
            resultNews.IsFavorite = Article.IsFavorite;



            PageNewsDetails page = new PageNewsDetails(resultNews);

            // Pushes onto the application's main page navigation stack rather than this page's.
            INavigation Navigation = Application.Current.MainPage.Navigation;

            page.OnClose += (sender, isFavorite) =>
            {
                // A favourite is appended and written only if the article was not already one, so
                // closing repeatedly does not add duplicates.
                if (isFavorite)
                {
                    if (Article.IsFavorite == false)
                    {
                        readarticles.Add(Article);
                        Article.IsFavorite = true;
                        serviceFavorites.WriteFavorites(readarticles);
                    }
                }
                else
                {
                    // Removal matches by Id rather than by instance. The file is rewritten only
                    // when at least one entry was actually removed.
                    if (readarticles.RemoveAll(a => a.Id == Article.Id) > 0)
                    {
                        serviceFavorites.WriteFavorites(readarticles);
                    }
                }
            };

            await Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// new Uri throws on a null, relative or malformed link; that exception is caught and logged,
    /// and no browser opens.
    /// </summary>
    public async Task GoToAdsLink(string link)
    {
        try
        {
            Uri uriAn = new Uri(link);
            await Browser.Default.OpenAsync(uriAn, BrowserLaunchMode.SystemPreferred);
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetAdvertisements()
    {
    }

    /// <summary>
    /// Declared async void as an override, so every exception has to be caught here; none can reach
    /// a caller.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            base.OnNavigatedTo(args);

            // Setting IsRefreshing to true raises Refreshing, which runs RefreshView_Refresh and
            // reloads the favourites each time the page is shown.
            refreshView.IsRefreshing = true;

            await GetAdvertisements();
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);

        }
    }

    /// <summary>
    /// Opened from a card tap. It has the same fetch, favourite sync and navigation steps as
    /// GetNewsDetails.
    /// </summary>
    public async Task GetArticleDetail(ModelArticle Article)
    {
        try
        {

            ModelNews resultNews = await Task.Run(() => service.GetArticleDetailsById(Article.Id));
            resultNews.IsFavorite = Article.IsFavorite;


            PageNewsDetails page = new PageNewsDetails(resultNews);

            INavigation Navigation = Application.Current.MainPage.Navigation;

            // readarticles must already be loaded by GetArticles, or Add and RemoveAll here throw
            // inside the event handler.
            page.OnClose += (sender, isFavorite) =>
            {
                if (isFavorite)
                {
                    if (Article.IsFavorite == false)
                    {
                        readarticles.Add(Article);
                        Article.IsFavorite = true;
                        serviceFavorites.WriteFavorites(readarticles);
                    }
                }
                else
                {
                    if (readarticles.RemoveAll(a => a.Id == Article.Id) > 0)
                    {
                        serviceFavorites.WriteFavorites(readarticles);
                    }
                }
            };

            await Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// The task from GetArticles is not awaited, so the spinner is cleared at once. The cards then
    /// update when the background read queues its main-thread work.
    /// </summary>
    private void RefreshView_Refresh(object sender, EventArgs e)
    {
        try
        {
            GetArticles();
            refreshView.IsRefreshing = false;
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Reads the favourites on a thread-pool task and queues every UI change onto the main thread.
    /// Exceptions are caught inside the task, so the returned task completes normally even when the
    /// read fails.
    /// </summary>
    public async Task GetArticles()
    {
        await Task.Factory.StartNew(() =>
        {
            try
            {
                readarticles = serviceFavorites.ReadFavorites();

                // An empty favourites list empties ArticleList and shows the notice.
                if (readarticles.Count == 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ArticleList.Clear();
                        borderWarning.IsVisible = true;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        borderWarning.IsVisible = false;
                        // Runs on the main thread because it changes the bound collection; ReplaceItems
                        // clears ArticleList and re-adds every favourite, so the reloaded list
                        // always matches the stored order exactly.
                        ReplaceItems(readarticles, ArticleList, 0, readarticles.Count);
                    });
                }
            }
            catch (Exception ex)
            {
                Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        });
    }

    /// <summary>
    /// Runs from the card's remove command on the UI thread, so ArticleList can be changed
    /// directly. The trailing check shows the notice once the last card is gone.
    /// </summary>
    public async Task SaveText(ModelArticle News)
    {
        try
        {

            // The item is removed from the displayed list and from readarticles before the file is
            // written, so the stored favourites match what is on screen. Remove uses instance
            // equality, so it relies on ArticleList and readarticles holding the same objects, as
            // ReplaceItems guarantees.
            ArticleList.Remove(News);

            readarticles.Remove(News);

            // A fresh local ServiceFavorite writes the file; it hides the field of the same name.
            ServiceFavorite serviceFavorites = new ServiceFavorite();

            serviceFavorites.WriteFavorites(readarticles);

            if (ArticleList.Count == 0)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    borderWarning.IsVisible = true;
                });
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Clears ToUpdate, then adds News[Start] up to News[End-1], pausing 20 ms after each add. For
    /// example, 5 favourites take about 100 ms. An End past News.Count throws, and the exception is
    /// logged, leaving ToUpdate partly filled.
    /// </summary>
    void ReplaceItems(List<ModelArticle> News, ObservableCollection<ModelArticle> ToUpdate, int Start, int End)
    {
        try
        {
            ToUpdate.Clear();

            for (int i = Start; i < End; i++)
            {
                ToUpdate.Add(News[i]);
                Thread.Sleep(20);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Appends News[Start] to News[End-1] after the existing items, pausing 20 ms after each,
    /// without clearing first.
    /// </summary>
    void AddItems(List<ModelArticle> News, ObservableCollection<ModelArticle> ToUpdate, int Start, int End)
    {
        try
        {
            for (int i = Start; i < End; i++)
            {
                ToUpdate.Add(News[i]);
                Thread.Sleep(20);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Merges a newer list into ToUpdate by prepending only the items ahead of the previously seen
    /// head. When either list is empty, all of News is appended and becomes the snapshot. When the
    /// heads share an Id, nothing changes and the snapshot is kept.
    /// </summary>
    void Update(List<ModelArticle> News, ObservableCollection<ModelArticle> ToUpdate)
    {
        try
        {
            if (News.Count == 0 || tosearch.Count == 0)
            {
                AddItems(News, ToUpdate, 0, News.Count);
                tosearch = News.ToList<ModelArticle>();
            }
            else if (News[0].Id != tosearch[0].Id)
            {

                toadd.Add(News[0]);

                // Collects items from News until one has the Id of the old head, tosearch[0]. If
                // none matches, every item of News is collected.
                for (int i = 1; i < News.Count; i++)
                {
                    if (News[i].Id != tosearch[0].Id)
                    {
                        toadd.Add(News[i]);
                    }
                    else
                    {
                        break;
                    }
                }
                // Inserting at index 0 from the last collected item back to the first keeps News
                // order. For example, with old head C and News [A,B,C,D], toadd is [A,B]; B is
                // inserted, then A, giving A, B before C.
                for (int i = (toadd.Count - 1); i >= 0; i--)
                {
                    ToUpdate.Insert(0, toadd[i]);
                    Thread.Sleep(20);
                }

                tosearch = News.ToList<ModelArticle>();
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    private void tapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // The sender is the card's BorderMain, whose BindingContext is the article. A sender
        // without a ModelArticle is ignored, and GetArticleDetail logs its own failures, so its
        // discarded task is never observed.
        var article = ((View)sender)?.BindingContext as ModelArticle;
        if (article != null)
        {
            _ = GetArticleDetail(article);
        }
    }

}
