/*
 * Builds a scrolling detail page for one gallery article. The constructor lays out everything in a
 * single Grid: an advert slot, the title, a date bar with share and favourite buttons, the main
 * image, the summary, an HTML body and a bound list of gallery entries. The favourite button flips
 * IsFavorite on the ModelGallery passed in and swaps its icon. When the page disappears, the
 * OnClose event reports that final flag to its subscribers. After the layout is assigned,
 * RunHeight resizes the HTML WebView from a JavaScript measurement of the document, and
 * OnNavigatedTo awaits GetAdvertisements each time the page is shown. The constructor and most
 * handlers wrap their work in try/catch and pass errors to Logs.LogException with the declaring
 * type name.
 */
using CommunityToolkit.Mvvm.Input;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Lornezo.Pages
{
    /// <summary>
    /// Page for a single ModelGallery held in News; the favourite toggle changes that object's
    /// IsFavorite directly, and the page reports the final value through OnClose.
    /// </summary>
    public class PageGalleryDetails : ContentPage
    {
        /// <summary>
        /// Read only in the constructor, where it decides both whether the advert border is visible
        /// and whether the advert WebView gets a URL, so changing it afterwards affects neither.
        /// </summary>
        private bool IsAddEnabled;
        /// <summary>
        /// Supplies the iframe_url loaded into the advert WebView and the link opened when the
        /// advert area is tapped.
        /// </summary>
        private ModelAdvertisement topAds;
        private ScrollView scrollView;

        private Border borderAdds;

        private WebView webViewDetails;

        private WebView webViewAdds;

        /// <summary>
        /// Set by the first navigation that WebView_Navigating sees; while it is true, later
        /// navigations are cancelled.
        /// </summary>
        private bool DisableClick;
        /// <summary>
        /// Favourites read through ServiceFavorite when the page is constructed.
        /// </summary>
        private List<ModelArticle> readarticles;

        public ObservableCollection<ModelGalleryItem> Gallery = new ObservableCollection<ModelGalleryItem>();
        ModelGallery News;
   
        private ServiceFavorite serviceFavorite = new ServiceFavorite();
        private ImageButton imageButtonSave;
        /// <summary>
        /// Raised from OnDisappearing with the article's IsFavorite value at the moment the page
        /// leaves the screen.
        /// </summary>
        public event EventHandler<bool> OnClose;
        public PageGalleryDetails(ModelGallery News)
        {
            try
            {
                this.News = News;
                readarticles = serviceFavorite.ReadFavorites();
                Title = Utils.ProgramTitle;
                BackgroundColor = Utils.ColorBackGroundAll;
                // The ScrollView holds the whole grid, so the title, body and gallery list scroll
                // together as one column.
                this.scrollView = new ScrollView()
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always
                };

                // Rows: 0 advert, 1 title, 2 date bar with share and favourite buttons, 3 main
                // image at a fixed 260, 4 summary, 5 HTML body, 6 the gallery list.
                Grid grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height =40
                        },
                        new RowDefinition
                        {
                            Height = 260
                        },
                         new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Star
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        }
                    },
                    Margin = new Thickness(0, 0, 0, 0)
                };

                this.borderAdds = new Border
                {
                    BackgroundColor = Utils.ColorBackGroundAll,
                    Stroke = Utils.ColorBackGroundAll
                };
                // When IsAddEnabled is false the border is hidden, and because row 0 is Auto the
                // advert row collapses to nothing.
                this.borderAdds.IsVisible = this.IsAddEnabled;
                this.webViewAdds = new WebView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                // topAds is dereferenced here only when adverts are enabled.
                if (this.IsAddEnabled)
                      this.webViewAdds.Source = new UrlWebViewSource()
                    {
                        Url = this.topAds.iframe_url
                    };
                TapGestureRecognizer tapGestureAds = new TapGestureRecognizer();
                // The lambda reads topAds.link when the tap happens, not when the recognizer is
                // created, so it uses whatever advert is stored at tap time.
                tapGestureAds.Tapped += (sender, e) => this.GoToAdsLink(this.topAds.link);
                this.borderAdds.GestureRecognizers.Add(tapGestureAds);
                this.borderAdds.Content = this.webViewAdds;
                Grid.SetRow(this.borderAdds, 0);
                grid.Children.Add(this.borderAdds);

                var title = new Label
                {
                    Margin = new Thickness(5, 8, 5, 5),
                    FontSize = 30,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
                    MaxLines = 10,
                    Text = News.Title,
                    FontFamily = Utils.ProgramFontName,
                    TextColor= Utils.ColorFontBlack
                };
                Grid.SetRow(title, 1);
                grid.Children.Add(title);

                var lblDate = new Label
                {
                    Margin = new Thickness(5, 10, 0, 5),
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    MaxLines = 2,
                    Text = News.PublishDate,
                    FontFamily = Utils.ProgramFontName
                };

                var borderlblDate = new Border
                {
                    Content = lblDate,
                    BackgroundColor = Utils.ColorBackGroundPageTitle,
                    Stroke = Utils.ColorBackGroundPageTitle,
                    StrokeThickness = 1
                };

                Grid.SetRow(borderlblDate, 2);
                grid.Children.Add(borderlblDate);

               
                // The share box sits at the right end of row 2 with a right margin of 50, while
                // the favourite box added later has no margin. The favourite icon is therefore
                // rightmost and share sits 50 units to its left, both drawn over the full-width
                // date bar added before them.
                var borderSave = new Border
                {
                    HeightRequest = 32,
                    WidthRequest = 32,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    StrokeThickness = 0,
                    Margin = new Thickness(0, 0, 50, 0),
                };
                ImageButton buttonShare = new ImageButton
                {
                    Source = "d_share.png",
                    Margin = new Thickness(0, 5, 5, 0)
                };
                // The command ignores its parameter and always shares the News captured by the
                // constructor, so the CommandParameter binding below does not change what is
                // shared.
                buttonShare.Command = new Command<ModelGallery>((_) =>
                {
                    this.ShareText(News);
                });
                buttonShare.SetBinding(ImageButton.CommandParameterProperty, ".");
                borderSave.Content = buttonShare;
               
                Grid.SetRow(borderSave, 2);
                grid.Children.Add(borderSave);

                var border = new Border
                {
                    HeightRequest = 32,
                    WidthRequest = 32,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    StrokeThickness = 0,
                };

                this.imageButtonSave = new ImageButton
                {
                    Source = "d_favorite.png",
                     Margin = new Thickness(0, 5, 5, 0)
                };

                // SaveText contains no awaits, so the toggle and icon swap complete synchronously
                // when the button is pressed.
                Command cmd = new Command(async () => await SaveText());

                

                // The starting icon mirrors the stored flag, using the same black-for-favourite
                // rule that SaveText applies after each toggle.
                if (News.IsFavorite)
                    imageButtonSave.Source = "d_favoriteblack.png";
                else
                    imageButtonSave.Source = "d_favorite.png";
                imageButtonSave.Command = cmd;
          

                imageButtonSave.SetBinding(ImageButton.CommandParameterProperty, ".");

                border.Content = imageButtonSave;

                Grid.SetRow(border, 2);
                grid.Children.Add(border);

                // Aspect.Fill stretches the main image to fill the fixed 260-high row whatever its
                // own proportions.
                var image = new Image
                {
                    Aspect=Aspect.Fill,
                    Source = News.ImageL.Url
                };

                Grid.SetRow(image, 3);
                grid.Children.Add(image);


                var message = new Label
                {
                    Margin = new Thickness(5, 8, 5, 5),
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
                    MaxLines = 10,
                    Text = News.Summary,
                    FontFamily = Utils.ProgramFontName,
                    TextColor = Utils.ColorFontBlack
                };
                Grid.SetRow(message, 4);

                grid.Children.Add(message);


                // InputTransparent lets touches pass through the body to the ScrollView, so swipes
                // over the article scroll the page; the -1 top margin pulls the WebView one unit
                // up toward the summary.
                this.webViewDetails = new WebView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    InputTransparent = true,
                    Margin = new Thickness(0, -1, 0, 0)
                };
                // The Details HTML goes through Utils.SetPage first, and that result through
                // Utils.RemoveHyperLinks, before it is loaded as the WebView source.
                this.webViewDetails.Source = new HtmlWebViewSource()
                {
                    Html = Utils.RemoveHyperLinks(Utils.SetPage(News.Details))
                };

                // Row 5 is a Star row inside an unbounded ScrollView, so the WebView's real height
                // comes from the HeightRequest values that RunHeight assigns.
                Grid.SetRow(this.webViewDetails, 5);
                grid.Children.Add(this.webViewDetails);


                VerticalStackLayout verticalStackLayout = new VerticalStackLayout()
                {
                    Margin = new Thickness(5, 15, 0, 0)
                };
                // Each gallery entry gets a 260-high image row bound to Url and an auto-height
                // text row bound to SummaryHtml.
                DataTemplate dataTemplate = new DataTemplate(() =>
                {
                    Grid itemGrid = new Grid
                    {
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition
                            {
                                Height = 260
                            },
                            new RowDefinition
                            {
                                Height = GridLength.Auto
                            }
                        }
                    };
                    Image itemImage = new Image()
                    {
                        Aspect = Aspect.Fill
                    };
                    itemImage.SetBinding(Image.SourceProperty, "Url");
                    Grid.SetRow(itemImage, 0);
                    itemGrid.Children.Add(itemImage);
                    Label itemSummary = new Label()
                    {
                        Margin = new Thickness(5, 10, 5, 10),
                        FontSize = 16.0,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
                        MaxLines = 20,
                        FontFamily = Utils.ProgramFontName
                    };
                    itemSummary.SetBinding(Label.TextProperty, "SummaryHtml");
                    // This second binding on TextProperty replaces the one set on the line above,
                    // so the label shows SummaryHtml passed through HtmlTextConverter.
                    itemSummary.SetBinding(Label.TextProperty, new Binding("SummaryHtml", BindingMode.Default, new HtmlTextConverter()));
                    Grid.SetRow(itemSummary, 1);
                    itemGrid.Children.Add(itemSummary);
                    return itemGrid;
                });
                // BindableLayout creates one template instance for every item in News.Gallery2 and
                // stacks them all at once; they scroll with the outer ScrollView rather than on
                // their own.
                BindableLayout.SetItemsSource(verticalStackLayout, News.Gallery2);
                BindableLayout.SetItemTemplate(verticalStackLayout, dataTemplate);
                Grid.SetRow(verticalStackLayout, 6);
                grid.Children.Add(verticalStackLayout);

          
                 scrollView.Content = grid;
                this.Content = scrollView;
                // Started without await, so the constructor returns while the measurement
                // continues; RunHeight's own try/catch logs failures because no caller observes
                // the task.
                this.RunHeight();
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Reports the state after all toggles; for example, an article that was not a
            // favourite and was pressed twice reports false.
            OnClose?.Invoke(this, News.IsFavorite);
        }

        public async Task SaveText()
        {
            try
            {
                // Each press inverts the flag, and the icon is then chosen from the new value.
                News.IsFavorite = !News.IsFavorite;
                if (News.IsFavorite)
                    imageButtonSave.Source = "d_favoriteblack.png";
                else
                    imageButtonSave.Source = "d_favorite.png";
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        public async Task GoToAdsLink(string link)
        {
            try
            {
                // new Uri throws for a null or relative link; the exception is caught and logged,
                // and no browser opens.
                Uri uri = new Uri(link);
                // BrowserLaunchMode.External opens the link in the system browser outside the app.
                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        /// <summary>
        /// As an async void override, its exceptions reach no caller, so this try/catch is where
        /// errors from GetAdvertisements are handled.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try
            {
                base.OnNavigatedTo(args);
                await GetAdvertisements();
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                
                // The first navigation passes and sets the flag, and every later one is cancelled.
                // For example, the initial content load goes through, and any navigation after it
                // is blocked.
                if (this.DisableClick)
                {
                    Task.Delay(200);
                    e.Cancel = true;
                }
                this.DisableClick = true;
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        private async Task RunHeight()
        {
            try
            {
               
                // The fixed request of 800 is queued on the main thread first, giving the WebView
                // a definite height before its content is measured.
                MainThread.BeginInvokeOnMainThread((Action)(() =>
                      webViewDetails.HeightRequest = 800));
                // Waits two seconds so the HTML has time to load and lay out before its height is
                // read.
                await Task.Delay(2000);
                // ConfigureAwait(false) lets the code after this line continue off the main
                // thread, which is why the height change below is sent back through
                // BeginInvokeOnMainThread.
                string height = await webViewDetails.EvaluateJavaScriptAsync("document.body.scrollHeight.toString();").ConfigureAwait(false);
                if (Convert.ToDouble(height) > 500)
                    MainThread.BeginInvokeOnMainThread((Action)(() =>
                        webViewDetails.HeightRequest = Convert.ToDouble(height) + 50));
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

      

        private void webView_Focused(object sender, FocusEventArgs e)
        {
          
        }

        /// <summary>
        /// The parameter shadows the News field; the article's Link is sent as the share URI with a
        /// fixed dialog title.
        /// </summary>
        public async Task ShareText(ModelGallery News)
        {
            try
            {
                string text = News.Link;
                await Share.Default.RequestAsync(new ShareTextRequest()
                {
                    Uri = text,
                    Title = ("Haber Paylaş")
                });
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        /// <summary>
        /// Awaited by OnNavigatedTo each time the page is navigated to.
        /// </summary>
        public async Task GetAdvertisements()
        {
          
        }
    }

    /// <summary>
    /// Plain holder that pairs a title, image, height and margin with an EventHandler delegate for
    /// one button entry.
    /// </summary>
    public class ButtonItems
    {
        public string Title;
        public string Image;
        public int Height;
        public Thickness Margin;

        public EventHandler Function;
    }

}
