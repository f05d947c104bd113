/*
 * Builds a scrolling home page of news sections in code and fills its bound collections from a
 * home-page snapshot, JSON cache files or per-section service calls. The constructor starts
 * GetNewsOnBackGround, which stores the snapshot in MainData and writes each of its sections to a
 * cache file under the app data directory. GetNewsList runs on each refresh. For every section it
 * prefers MainData, then the cache file, then a direct service call, and it merges the result into
 * the bound collection on the main thread through Update or UpdateHeadLine. Taps on items lead to
 * detail pages or the external browser, and closing a detail page updates the favourites list
 * readarticles and writes it back through ServiceFavorite. readarticles is assigned only in
 * GetNewsList, so the favourite paths depend on a refresh having run first.
 */
using CommunityToolkit.Mvvm.Input;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using Microsoft.Maui.Layouts;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Loader;
using static Lornezo.Models.ModelAdvertisement;
using RoundRectangle = Microsoft.Maui.Controls.Shapes.RoundRectangle;

namespace Lornezo.Pages {
    public class PageMain : PageLayoutMain {
        /// <summary>
        /// Starts true. GetNewsOnBackGround sets it to false after it stores a snapshot. The next
        /// pull-to-refresh then loads the older last-minute items once and sets it back to true, so
        /// each snapshot triggers that extra load at most once.
        /// </summary>
        private bool isUpdateWritten = true;

        /// <summary>
        /// The constructor reads each of these flags once. A flag decides whether its ad border is
        /// visible and whether its WebView is given the matching ad's iframe_url.
        /// </summary>
        private bool IsAddEnabledTop;
        private bool IsAddEnabledMidlle;
        private bool IsAddEnabledBellow;
        private bool IsAddEnabledPopup;

        /// <summary>
        /// Each border holds one WebView and sits at a fixed place in the main stack: above the
        /// headline carousel, after the market list, and after the news list.
        /// </summary>
        private Border borderAdsTop;
        private Border borderAdsMiddle;
        private Border borderAdsBellow;

        private WebView webViewAdsTop;
        private WebView webViewAdsMiddle;
        private WebView webViewAdsBellow;

        /// <summary>
        /// Ad models supply iframe_url for the WebViews and link for the external browser. The
        /// constructor reads iframe_url only when the matching flag is true.
        /// </summary>
        private ModelAdvertisement AdsTop;
        private ModelAdvertisement AdsMiddle;
        private ModelAdvertisement AdsBellow;
        private ModelAdvertisement AdsPopup;

        private ScrollView scrollView;
        /// <summary>
        /// Wraps the scroll view. Pull-to-refresh, or OnNavigatedTo setting IsRefreshing, raises
        /// Refreshing, which runs RefreshView_Refresh.
        /// </summary>
        private RefreshView refreshView = new RefreshView();
        private CarouselView carouselView;
        private CarouselView carouselViewDailyWriters;

        /// <summary>
        /// One instance of each service is held for the page's lifetime. Article lists, headlines,
        /// authors and galleries each go through their own service.
        /// </summary>
        private ServiceNews service = new ServiceNews();
        private ServiceFavorite serviceFavorite = new ServiceFavorite();
        private ServiceHeadLine serviceHeadLine = new ServiceHeadLine();
        private ServiceAuthor serviceAuthor = new ServiceAuthor();
        private ServiceGallery serviceGallery = new ServiceGallery();

        /// <summary>
        /// Supplies the combined home-page snapshot that GetNewsOnBackGround stores in MainData.
        /// </summary>
        private ServiceMainPage serviceMainPage = new ServiceMainPage();

        /// <summary>
        /// The favourites list. GetNewsList reloads it from ServiceFavorite. SaveText and the
        /// detail-page OnClose handlers change it, and after each change the whole list is written
        /// back with WriteFavorites. IsInFavorites scans it by Id to set each item's IsFavorite.
        /// </summary>
        private List<ModelArticle> readarticles;

        /// <summary>
        /// One cache file per section, all in the app data directory. GetNewsOnBackGround writes
        /// them from the snapshot. GetNewsList reads or refills them only while MainData is null.
        /// Because the files persist, a page whose snapshot has not yet arrived can still show the
        /// last stored data.
        /// </summary>
        string pathMarketLine = Path.Combine(FileSystem.Current.AppDataDirectory, "finance.json");
        string pathLastMinute = Path.Combine(FileSystem.Current.AppDataDirectory, "lastminute.json");
        string pathPopular = Path.Combine(FileSystem.Current.AppDataDirectory, "topread.json");
        string pathHeadline = Path.Combine(FileSystem.Current.AppDataDirectory, "headline.json");
        string pathHeadlineT = Path.Combine(FileSystem.Current.AppDataDirectory, "headlinet.json");
        string pathHeadlineR = Path.Combine(FileSystem.Current.AppDataDirectory, "headliner.json");

        /// <summary>
        /// The daily writers cache follows the same write and read rules as the section files
        /// above.
        /// </summary>
        string pathDailyWriters = Path.Combine(FileSystem.Current.AppDataDirectory, "dailywriters.json");

        /// <summary>
        /// OnNavigatedTo skips the automatic refresh when the last GetNewsList started no more than
        /// this many seconds ago.
        /// </summary>
        const int DurationOfReFecth = 30; // seconds
        /// <summary>
        /// Starts 60 seconds in the past, so on the first navigation the elapsed time is at least
        /// 60, which is over 30, and the automatic refresh runs.
        /// </summary>
        DateTime TimeOfFetch = DateTime.Now.AddSeconds(-60);


        /// <summary>
        /// FinansHatti feeds the market list and holds at most 5 items. RemainingList1 feeds the
        /// main news list: it starts with up to 20 items and grows when older items are appended.
        /// </summary>
        public ObservableCollection<ModelArticle> FinansHatti { get; set; } = new ObservableCollection<ModelArticle>();
        public ObservableCollection<ModelArticle> RemainingList1 { get; set; } = new ObservableCollection<ModelArticle>();
        public ObservableCollection<ModelArticle> RemainingList2 { get; set; } = new ObservableCollection<ModelArticle>();

        /// <summary>
        /// Feeds the popular list, capped at 5 items by GetNewsList.
        /// </summary>
        public ObservableCollection<ModelArticle> TopReadList = new ObservableCollection<ModelArticle>();
        /// <summary>
        /// Feeds the top carousel, capped at 20 headlines.
        /// </summary>
        public ObservableCollection<ModelHeadLine> TopHeadLineList { get; set; } = new ObservableCollection<ModelHeadLine>();

        /// <summary>
        /// Holds the top and right headline categories joined together, trimmed to the first 6.
        /// </summary>
        public ObservableCollection<ModelHeadLine> SideHeadLineList { get; set; } = new ObservableCollection<ModelHeadLine>();

        /// <summary>
        /// Feeds the daily writers carousel. GetNewsList clears and refills it on every refresh
        /// instead of merging.
        /// </summary>
        public ObservableCollection<ModelAuthorDaily> AuthorList = new ObservableCollection<ModelAuthorDaily>();

        /// <summary>
        /// Null until a snapshot fetch succeeds. From then on, every loader in GetNewsList takes
        /// its data from here and skips both the cache files and the services.
        /// </summary>
        public ModelMainPage? MainData;

        /// <summary>
        /// Starts the snapshot fetch without waiting for it, then builds the sections top to bottom
        /// into one vertical stack. The order of the Main.Children.Add calls is the order shown on
        /// screen. If any step throws, the rest is skipped, including setting Content, and the
        /// exception is only logged.
        /// </summary>
        public PageMain(string Title) {
            try {
                GetNewsOnBackGroundOnMain();

                // Shared font size for the side headline, market and popular item templates.
                int FSize = 17;

                // Sets the theme for the whole application, not just this page.
                Application.Current.UserAppTheme = AppTheme.Light;

                // GetMultiplier receives the display width in raw pixels. The result becomes the
                // WidthRequest of every side-headline card.
                double Width = Engines.Utils.GetMultiplier((int) DeviceDisplay.MainDisplayInfo.Width);

                #region Main Layout
                scrollView = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand };

                // The negative top margin pulls the whole stack 12 units up under the page header.
                var Main = new VerticalStackLayout { Margin = new Thickness(0, -12, 0, 0) };

                #region Wep banner
                borderAdsTop = new Border { BackgroundColor = Engines.Utils.ColorBackGroundAll, Stroke = Engines.Utils.ColorBackGroundAll, Margin = new Thickness(0, 15, 0, 0) };
                borderAdsTop.IsVisible = IsAddEnabledTop;
                webViewAdsTop = new WebView() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                // The ad URL is assigned only when the flag is on, so a hidden ad border has no
                // source to load.
                if (IsAddEnabledTop) webViewAdsTop.Source = new UrlWebViewSource { Url = AdsTop.iframe_url };

                var tapGestureReady = new TapGestureRecognizer();
                tapGestureReady.Tapped += (sender, e) => { GoToAdsLink(AdsTop.link); };
                borderAdsTop.Content = webViewAdsTop;

                Main.Children.Add(borderAdsTop);
                #endregion

                #region Carousel Horizontal 1
                // Top headline carousel, 260 units tall and bound to TopHeadLineList. Each item is
                // a full-width image with the titles laid over its bottom edge.
                carouselView = new CarouselView {
                    Margin = new Thickness(-1, 10, -1, 0),
                    HeightRequest = 260,
                    VerticalOptions = LayoutOptions.Start,
                    ItemsSource = TopHeadLineList,
                    ItemTemplate = new DataTemplate(() => {

                        // Each templated item gets its own tap recognizer. OnTopHeadLineTapped
                        // reads the tapped border's BindingContext to find the headline.
                        var border = new Border { Margin = new Thickness(0) };

                        border.Padding = new Thickness(0);
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        tapGesture.Tapped += OnTopHeadLineTapped;
                        border.GestureRecognizers.Add(tapGesture);

                        var image = new Image() {
                            Source = new UriImageSource {
                                CacheValidity = TimeSpan.FromDays(1),
                                CachingEnabled = true
                            },
                            Aspect = Aspect.Fill
                        };
                        image.SetBinding(Image.SourceProperty, "ImageS");

                        // Aligned to the bottom of the cell, so the title labels sit on the lower
                        // edge of the image.
                        var layout = new VerticalStackLayout { VerticalOptions = LayoutOptions.End };

                        var title = new Label {
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(10,0,10,0),
                            VerticalOptions = LayoutOptions.End,
                            LineBreakMode = LineBreakMode.WordWrap,
                            TextColor = Engines.Utils.ColorBackGroundSectionTitle,
                            BackgroundColor = Engines.Utils.ColorBackGroundProgramTitle,
                            Padding = new Thickness(5,0,5,0),
                            FontFamily = Engines.Utils.ProgramFontName
                        };
                        // The spot title is shown in upper case through UppercaseConverter.
                        title.SetBinding(Label.TextProperty, new Binding("SpotTitle", converter: new UppercaseConverter()));

                        var subTitle = new Label {
                            FontSize = 20,
                            VerticalOptions = LayoutOptions.End,
                            Margin = new Thickness(0, 10, 0, 10),
                            LineBreakMode = LineBreakMode.WordWrap,
                            MaxLines = 2,
                            TextColor = Colors.White,
                            BackgroundColor = Engines.Utils.ColorFontBlack,
                            Padding = new Thickness(15,0,15,0),
                            FontFamily = Engines.Utils.ProgramFontName,
                            Opacity = .8
                        };
                        // The short title is limited to two wrapped lines over a semi-transparent
                        // dark band.
                        subTitle.SetBinding(Label.TextProperty, "ShortTitle");

                        layout.Children.Add(title);
                        layout.Children.Add(subTitle);

                        // The grid has a single star row. The image and the text stack share that
                        // cell, so the text is drawn over the image.
                        var grid = new Grid();
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                        grid.Children.Add(image);
                        grid.Children.Add(layout);
                        grid.SetRow(layout, 0);
                        border.Content = grid;
                        return border;
                    })
                    
                };
                // Shows one square dot per carousel item and highlights the current position.
                var indicatorView = new IndicatorView {
                    IndicatorColor = Colors.LightGray,
                    SelectedIndicatorColor = Engines.Utils.ColorBackGroundProgramTitle,
                    Margin = new Thickness(0, 10, 0, -10),
                    IndicatorsShape = IndicatorShape.Square,
                    IndicatorSize = 8,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };
                Main.Children.Add(carouselView);
                // Linking the indicator to the carousel is what keeps the dots in step with
                // swiping. Adding it to the stack only places it on screen.
                carouselView.IndicatorView = indicatorView;
                Main.Children.Add(indicatorView);
                #endregion

                #region Daily Writers
                var DailyWritersStack = new StackLayout() { Margin = new Thickness(0, 15, 0, 0) };

                // Carousel of daily writers, 130 units tall and bound to AuthorList. Each item
                // shows a round photo, the writer's name and the title of the latest post.
                carouselViewDailyWriters = new CarouselView {
                    Margin = new Thickness(-1, 10, -1, 0),
                    HeightRequest = 130,
                    VerticalOptions = LayoutOptions.Start,
                    ItemsSource = AuthorList,
                    ItemTemplate = new DataTemplate(() => {
                    
                        Border border = new Border { Margin = new(10,02,10,02) };
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        tapGesture.Tapped += OnDailyWriterTapped;
                        border.GestureRecognizers.Add(tapGesture);

                        // Two columns: an auto-width column for the photo and a star column for
                        // the text. Four auto rows, which the photo frame spans.
                        var grid = new Grid { Margin = new Thickness(12, 5, 0, 5), ColumnSpacing = 25 };
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });

                        var image = new Image {
                            HeightRequest = 100,
                            WidthRequest = 100,
                            Aspect = Aspect.Fill,
                            Source = new UriImageSource {
                                CacheValidity = TimeSpan.FromDays(1),
                                CachingEnabled = true
                            }
                        };
                        // A nested binding path that reads the Url property of the item's Image.
                        image.SetBinding(Image.SourceProperty, "Image.Url");

                        // Wrap the image in a Frame to clip it round
                        var frame = new Frame {
                            Margin = new Thickness(0, 15, 0, 0),
                            HeightRequest = 100,
                            WidthRequest = 100,
                            CornerRadius = 50,
                            BorderColor = Colors.Transparent,
                            Padding = 0,
                            IsClippedToBounds = true,
                            Content = image
                        };

                        grid.Children.Add(frame);
                        // Spanning all four rows keeps the photo beside both text rows instead of
                        // stretching the first row.
                        grid.SetRowSpan(frame, 4);
                        grid.SetColumn(frame, 0);
                        grid.SetRow(frame, 0);

                        var name = new Label {
                            Margin = new Thickness(0, 15, 0, 0),
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            MaxLines = 2,
                            FontFamily = Engines.Utils.ProgramFontName,
                            TextColor = Colors.Red
                        };
                        // The name is cut at the end of the second line when it is too long.
                        name.SetBinding(Label.TextProperty, "Name");
                        grid.Children.Add(name);
                        grid.SetColumn(name, 1);
                        grid.SetRow(name, 0);

                        var latestArticle = new Label {
                            Margin = new Thickness(0, 5, 5, 0),
                            FontSize = 18,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            FontFamily = Engines.Utils.ProgramFontName
                        };

                        // Another nested path: the title of the writer's latest post.
                        // GetAuthorArticle opens that same post on tap.
                        latestArticle.SetBinding(Label.TextProperty, "LastPost.Title");
                        grid.Children.Add(latestArticle);
                        grid.SetColumn(latestArticle, 1);
                        grid.SetRow(latestArticle, 1);
                        border.Content = grid;
                        return border;
                    })
                };
                var indicatorViewDailyWriters = new IndicatorView {
                    IndicatorColor = Colors.LightGray,
                    SelectedIndicatorColor = Engines.Utils.ColorBackGroundProgramTitle,
                    Margin = new Thickness(0, 10, 0, -10),
                    IndicatorsShape = IndicatorShape.Square,
                    IndicatorSize = 8,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };

                DailyWritersStack.Children.Add(UIHelper.GetTextHeader("Günün Yazarları", Engines.Utils.ColorFontRed));
                DailyWritersStack.Children.Add(carouselViewDailyWriters);
                // Same pairing as the top carousel: the indicator has to be linked to this
                // carousel, not only added to the stack.
                carouselViewDailyWriters.IndicatorView = indicatorViewDailyWriters;
                DailyWritersStack.Children.Add(indicatorViewDailyWriters);

                Main.Children.Add(DailyWritersStack);
                #endregion

                #region SliderList
                var SlideCollectionViewStck = new StackLayout() { Margin = new Thickness(0, 20, 0, 0) };

                // A wrapping row flex layout that lays the side-headline cards out as a grid.
                FlexLayout SlideCollectionView = new FlexLayout {
                    AlignContent = FlexAlignContent.Stretch,
                    AlignItems = FlexAlignItems.Center,
                    Direction = FlexDirection.Row,
                    JustifyContent = FlexJustify.Start,
                    Wrap = FlexWrap.Wrap,
                };
                // The binding has a Source and no path, so it binds the collection object itself
                // as the items source.
                SlideCollectionView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding { Source = SideHeadLineList });

                DataTemplate itemTemplate = new DataTemplate(() => {
                    Border border = new Border {
                        Margin = new Thickness(5, 5, 5, 5),
                        HeightRequest = 190,
                        WidthRequest = Width,
                        StrokeThickness = 0
                    };


                    // A relative basis of 0.5 gives each card half the row. With the usual 6 items
                    // this makes 3 rows of 2 cards.
                    FlexLayout.SetBasis(border, new FlexBasis(.5f, true));
                    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += OnSideHeadLineTapped;
                    border.GestureRecognizers.Add(tapGesture);

                    Grid grid = new Grid();
                
                    // The image row is fixed at 120 units and the title takes the rest of the
                    // 190-unit card.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    var image = new Image() { 
                        Aspect = Aspect.Fill, 
                        Source = new UriImageSource {
                            CacheValidity = TimeSpan.FromDays(1),
                            CachingEnabled = true
                        },
                        Margin = new Thickness(0, 0, 0, 0),
                    };

                    image.SetBinding(Image.SourceProperty, "ImageS");
                    grid.Children.Add(image);
                    grid.SetRow(image, 0);

                    // The title is cut after three lines so every card keeps the same height.
                    var title = new Label {
                        FontSize = FSize,
                        FontAttributes = FontAttributes.None,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        MaxLines = 3,
                        FontFamily = Engines.Utils.ProgramFontName,
                        Margin = new Thickness(0, 5, 5, 0),
                    };
                    title.SetBinding(Label.TextProperty, "ShortTitle");
                    grid.Children.Add(title);
                    grid.SetRow(title, 1);

                    border.Content = grid;

                    return border;
                });

                BindableLayout.SetItemTemplate(SlideCollectionView, itemTemplate);

                SlideCollectionViewStck.Children.Add(SlideCollectionView);

                Main.Children.Add(SlideCollectionViewStck);
                #endregion

                #region Financial Line
                StackLayout FinansStack = new StackLayout { Margin = new Thickness(0, 30, 0, 0) };

                // A bindable stack creates a view for every item without virtualisation.
                // GetNewsList caps this list at 5 items.
                var MarketCollectionView = new VerticalStackLayout() { Margin = new Thickness(0, 0, 0, 10), Spacing = 1 };
                MarketCollectionView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding { Source = FinansHatti });

                DataTemplate MarketItemTemplate = new DataTemplate(() => {

                    var border = new Border {
                        Margin = new Thickness(12, 2, 12, 2),
                        HeightRequest = 48,
                        StrokeShape = new RoundRectangle {
                            CornerRadius = 6
                        },
                        Stroke = Engines.Utils.ColorFontBlack,
                        StrokeThickness = 0.5
                    };
                    // The card background comes from the article's Color property.
                    border.SetBinding(Border.BackgroundColorProperty, "Color");
                    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += OnMarketItemTapped;
                    border.GestureRecognizers.Add(tapGesture);

                    var grid = new Grid();
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                    // A single line, cut at the end, so the 48-unit card height is never exceeded.
                    var Title = new Label {
                        FontSize = FSize,
                        FontAttributes = FontAttributes.None,
                        HorizontalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start, 
                        VerticalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        MaxLines = 1,
                        FontFamily = Engines.Utils.ProgramFontName,
                        TextColor = Colors.Black,
                        Margin = new Thickness(10, 0, 10, 0),
                    };
                    Title.SetBinding(Label.TextProperty, "Title");
                    grid.Children.Add(Title);
                    grid.SetRow(Title, 1);

                    border.Content = grid;

                    return border;
                });

                BindableLayout.SetItemTemplate(MarketCollectionView, MarketItemTemplate);

                FinansStack.Children.Add(UIHelper.GetTextHeader("Piyasalar", Engines.Utils.ColorFontRed));
                FinansStack.Children.Add(MarketCollectionView);

                Main.Children.Add(FinansStack);
                #endregion

                #region Wep banner Ghost
                // Middle ad slot, placed between the market list and the news list. It is visible
                // only when its flag is on.
                borderAdsMiddle = new Border { BackgroundColor = Engines.Utils.ColorBackGroundAll, Stroke = Engines.Utils.ColorBackGroundAll };
                borderAdsMiddle.IsVisible = IsAddEnabledMidlle;
                webViewAdsMiddle = new WebView() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                if (IsAddEnabledMidlle) webViewAdsMiddle.Source = new UrlWebViewSource { Url = AdsMiddle.iframe_url };

                var tapGestureReadyAds = new TapGestureRecognizer();
                tapGestureReadyAds.Tapped += (sender, e) => { GoToAdsLink(AdsMiddle.link); };
                borderAdsMiddle.Content = webViewAdsMiddle;

                Main.Children.Add(borderAdsMiddle);
                #endregion

                #region NewsList
                // The main news list, bound to RemainingList1. It shows up to 20 last-minute
                // items, followed by any older items appended later.
                StackLayout HayatStack = new StackLayout { Margin = new Thickness(0, 30, 0, 0) };

                var NewsCollectionView = new VerticalStackLayout() { Margin = new Thickness(0, 0, 0, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
                NewsCollectionView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding { Source = RemainingList1 });
                DataTemplate NewsItemTemplate = new DataTemplate(() => {
                    var border = new Border {
                        StrokeShape = new RoundRectangle() { CornerRadius = 6 },
                        StrokeThickness = 0,
                        Margin = new Thickness(0, 0, 0, 10)
                };
                    border.SetBinding(Border.BackgroundColorProperty, "Color");
                    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += OnNewsItemTapped;
                    border.GestureRecognizers.Add(tapGesture);

                    // Four rows: a 260-unit image, then category with the buttons, then the
                    // headline, then a spare auto row.
                    var grid = new Grid {
                        Margin = new Thickness(0, 0, 0, 0),
                        RowSpacing = 0
                    };
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    grid.RowDefinitions.Add(new RowDefinition { Height = 260 }); //Resmin büyüklüğünü burada verediğiniz row height değerine göre otomatik ayarlanıyor.
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var image = new Image {
                        Margin = new Thickness(0, 10, 0, 0),
                        Aspect = Aspect.Fill,
                        Source = new UriImageSource {
                            CacheValidity = TimeSpan.FromDays(1),
                            CachingEnabled = true
                        },
                    };

                    image.SetBinding(Image.SourceProperty, "ImageS");
                    grid.Children.Add(image);
                    grid.SetRow(image, 0);

                    // The category sits at the left of row 1, the same row that holds the share
                    // and favourite buttons on the right.
                    var Category = new Label {
                        Margin = new Thickness(5, 5, 10, 0),
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.End,
                        LineBreakMode = LineBreakMode.WordWrap,
                        TextColor = Engines.Utils.ColorBackGroundProgramTitle,
                        FontFamily = Engines.Utils.ProgramFontName
                    };
                    
                    // The category name is read from the nested Category object and shown in upper
                    // case.
                    Category.SetBinding(Label.TextProperty, new Binding("Category.Name", converter: new UppercaseConverter()));
                    grid.Children.Add(Category);
                    grid.SetRow(Category, 1);
                    grid.SetColumn(Category, 0);

                    // A 32-by-32 holder that anchors the share button to the top right of row 1.
                    var ShareImage = new Border {
                        HeightRequest = 32, 
                        WidthRequest = 32,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        StrokeThickness = 0,
                        Margin = new Thickness(0, 5, 5, 0)
                    };

                    // The command receives the article through the CommandParameter binding below
                    // and passes it to ShareText.
                    var BtnShareImage = new ImageButton {
                        Source = "d_share.png",
                        Margin = new Thickness(0, 5, 5, 0),
                        Command = new Command<ModelArticle>((clikedItem) => {
                            ShareText(clikedItem);
                        })
                    };

                    // The "." path binds the whole item, so the command parameter is the
                    // ModelArticle behind this card.
                    BtnShareImage.SetBinding(ImageButton.CommandParameterProperty, new Binding(".") { Mode = BindingMode.OneWay });
                    ShareImage.Content = BtnShareImage;
                    grid.Children.Add(ShareImage);
                    grid.SetRow(ShareImage, 1);

                    // The 50-unit right margin places this button to the left of the share button
                    // in the same row.
                    var Favorite = new Border {
                        HeightRequest = 32,
                        WidthRequest = 32,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        StrokeThickness = 0,
                        Margin = new Thickness(0, 5, 50, 0)
                    };

                    var BtnFavorite = new ImageButton { Source = "d_favorite.png", Margin = new Thickness(0, 5, 5, 0) };
                    // The icon follows IsFavorite through BoolToImageConverter, so once bound it
                    // replaces the starting image.
                    BtnFavorite.SetBinding(ImageButton.SourceProperty,new Binding("IsFavorite",converter: new BoolToImageConverter()));
                    // Tapping toggles the favourite through SaveText, which flips IsFavorite and
                    // rewrites the stored favourites list.
                    BtnFavorite.Command = new Command<ModelArticle>((clikedItem) => {
                        SaveText(clikedItem);
                    });

                    BtnFavorite.SetBinding(ImageButton.CommandParameterProperty, new Binding(".") { Mode = BindingMode.OneWay });
                    Favorite.Content = BtnFavorite;
                    grid.Children.Add(Favorite);
                    grid.SetRow(Favorite, 1);

                    // The headline is limited to two lines and sits in row 2, under the category
                    // and buttons.
                    var Headline = new Label {
                        Margin = new Thickness(5, 10, 5, 0),
                        FontSize = 19,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        MaxLines =2,
                        FontFamily = Engines.Utils.ProgramFontName
                    };
                    Headline.SetBinding(Label.TextProperty, "Title");
                    grid.Children.Add(Headline);
                    grid.SetRow(Headline, 2);
                    grid.SetColumn(Headline, 0);

                    border.Content = grid;
                    return border;
                });   

                BindableLayout.SetItemTemplate(NewsCollectionView, NewsItemTemplate);

                HayatStack.Children.Add(NewsCollectionView);
                Main.Children.Add(HayatStack);
                #endregion

                #region Wep banner Ghost 2
                // Lowest ad slot, between the news list and the popular list.
                borderAdsBellow = new Border { BackgroundColor = Engines.Utils.ColorBackGroundAll, Stroke = Engines.Utils.ColorBackGroundAll, Margin = new Thickness(0, 15, 0, 0) };
                borderAdsBellow.IsVisible = IsAddEnabledBellow;
                webViewAdsBellow = new WebView() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                if (IsAddEnabledBellow) webViewAdsBellow.Source = new UrlWebViewSource { Url = AdsBellow.iframe_url };

                var tapGestureReadyAds2 = new TapGestureRecognizer();
                tapGestureReadyAds2.Tapped += (sender, e) => { GoToAdsLink(AdsMiddle.link); };
                borderAdsBellow.Content = webViewAdsBellow;

                Main.Children.Add(borderAdsBellow);
                #endregion

                #region PopularList
                // The popular list, bound to TopReadList, shown under its own red header.
                StackLayout OkumussaStack = new StackLayout { Margin = new Thickness(0, 30, 0, 0) };

                var FreshNewsCollectionView = new VerticalStackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
                FreshNewsCollectionView.SetBinding(BindableLayout.ItemsSourceProperty, new Binding { Source = TopReadList });

                DataTemplate FreshNewsItemTemplate = new DataTemplate(() => {
                    // The -2 top margin overlaps neighbouring rows slightly, so consecutive items
                    // read as one block.
                    Border border = new Border {
                        HeightRequest = 60,
                        Margin = new Thickness(0,-2,0,0),
                        StrokeShape = new RoundRectangle{
                            CornerRadius = 2,
                        },
                        StrokeThickness = 0,
                       
                    };
                    // A 10-by-10 box with corner radius 5 is drawn as a red dot.
                    BoxView boxView = new BoxView()
                    {
                        Color = Colors.Red,
                        WidthRequest = 10,
                        HeightRequest = 10,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        CornerRadius = 5,
                        Margin = new Thickness(10, 0, 0, 0)
                    };

                    TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                    tapGesture.Tapped += OnTopReadTapped;
                    border.GestureRecognizers.Add(tapGesture);

                    Label FreshHeadline = new Label {
                        Margin = new Thickness(5,0,5,0),
                        FontSize = FSize,
                        FontAttributes = FontAttributes.None,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Center,
                        MaxLines = 2,
                        LineHeight = 1.2,
                        LineBreakMode = LineBreakMode.WordWrap,
                        FontFamily = Engines.Utils.ProgramFontName,
                    };

                    FreshHeadline.SetBinding(Label.TextProperty, "Title");

                    // Two columns: an auto-width column for the dot and a star column for the
                    // title, 10 units apart.
                    Grid grid = new Grid();

                    grid.RowDefinitions.Add(new RowDefinition {
                        Height = GridLength.Star
                    });

                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    grid.ColumnSpacing = 10;

                    grid.Children.Add(boxView);
                    grid.SetColumn(boxView, 0);
                    grid.Children.Add(FreshHeadline);
                    grid.SetColumn(FreshHeadline, 1);

                    border.Content = grid;

                    return border;
                });   

                BindableLayout.SetItemTemplate(FreshNewsCollectionView, FreshNewsItemTemplate);

                OkumussaStack.Children.Add(Engines.UIHelper.GetTextHeader("Popüler İçerikler", Engines.Utils.ColorFontRed));
                OkumussaStack.Children.Add(FreshNewsCollectionView);
                Main.Children.Add(OkumussaStack);
                #endregion

                #region Copyright
                VerticalStackLayout Secondary = new VerticalStackLayout { Margin = new Thickness(20, 20, 20, 10), Spacing = 1, HorizontalOptions= LayoutOptions.FillAndExpand };

                var ButtonCopyright = new Button { Text = "YASAL UYARI", FontAttributes = FontAttributes.Bold }; ;
                ButtonCopyright.BackgroundColor = Engines.Utils.ColorBackGroundAll;
                ButtonCopyright.BorderColor = Engines.Utils.ColorFontBlack;
                ButtonCopyright.TextColor = Engines.Utils.ColorFontBlack;
                ButtonCopyright.BorderWidth = 1;
                ButtonCopyright.FontFamily = Engines.Utils.ProgramFontName;
                ButtonCopyright.CornerRadius = 6;
                ButtonCopyright.Margin = new Thickness(20, 0, 20, 20);
                ButtonCopyright.FontSize = 12;
                ButtonCopyright.Clicked += ButtonCopyright_Clicked;
                VisualStateManager.SetVisualStateGroups(ButtonCopyright, new VisualStateGroupList { VisualStateGroup });
                Secondary.Children.Add(ButtonCopyright);

                var Coder = new Label { Text = "Yazılım & Tasarım Örnek Firma" };
                Coder.HorizontalOptions = LayoutOptions.Center;
                Coder.HorizontalTextAlignment = TextAlignment.Center;
                Coder.FontSize = 10;
                Coder.Margin = new Thickness(0, 10, 0, 20);
                Coder.FontFamily = Engines.Utils.ProgramFontName;
                Main.Children.Add(Secondary);
                Main.Children.Add(Coder);
                #endregion
                #endregion

                // The title is stored on the header label but kept hidden on this page.
                PageTitle.Text = Title;
                PageTitle.IsVisible = false;
                // Subscribing here means both a user pull and the IsRefreshing assignment in
                // OnNavigatedTo run RefreshView_Refresh.
                refreshView.Refreshing += RefreshView_Refresh;

                // The nesting is Main inside the scroll view, inside the refresh view, inside the
                // base layout's PageMain container. The page content is then set to Full.
                scrollView.Content = Main;

                refreshView.Content = scrollView;

                PageMain.Children.Add(refreshView);

                Content = Full;
            } catch (Exception e) {
                // Every method here logs with the declaring type's full name and then returns, so
                // failures never leave this class.
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        

        /// <summary>
        /// Opens the ad link in the external browser. An unparsable or null link makes the Uri
        /// constructor throw, which is caught and logged, so nothing opens.
        /// </summary>
        public async Task GoToAdsLink(string link) {
            try {
                Uri uri = new Uri(link);
                await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Opens the platform share sheet with the article's Link as the shared Uri and a fixed
        /// dialog title.
        /// </summary>
        public async Task ShareText(ModelArticle News) {
            try {
                await Share.Default.RequestAsync(new ShareTextRequest {
                    Uri = News.Link,
                    Title = "Haber Paylaş"
                });
            }  catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Flips IsFavorite first and then branches on the new value. For example, an article that
        /// is not a favourite becomes true and is appended. A favourite becomes false and every
        /// entry with its Id is removed. The whole list is then written back.
        /// </summary>
        public async Task SaveText(ModelArticle News) {
            try {
                News.IsFavorite = !News.IsFavorite;
                if (News.IsFavorite) {
                    readarticles.Add(News);
                } else {
                    readarticles.RemoveAll(a => a.Id == News.Id);
                }
                serviceFavorite.WriteFavorites(readarticles);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// A linear scan by Id. A null list counts as no favourites. Update runs this for every
        /// item in a list, so each refresh scans the whole favourites list once per item.
        /// </summary>
        private bool IsInFavorites(string articleid) {
            if (readarticles == null) return false;

            foreach (ModelArticle item in readarticles) {
                if (item.Id == articleid) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a minimal ModelArticle from the writer's latest post, using only its Id and
        /// Title. It opens that post in PageArticleDetails and passes the writer's Id.
        /// </summary>
        public async Task GetAuthorArticle(ModelAuthorDaily authorDaily) {
            try {
                ModelArticle Article = new ModelArticle();
                Article.Id = authorDaily.LastPost.Id;
                Article.Title = authorDaily.LastPost.Title;

                PageArticleDetails page = new PageArticleDetails(Article, authorDaily.Id);
                await Application.Current.MainPage.Navigation.PushAsync(page);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Blocks a pool thread on GetAuthorsDaily through Result. The items are added to
        /// AuthorList on the main thread, and swiping is switched off and back on around that step.
        /// </summary>
        public async Task GetAuthors() {
            await Task.Factory.StartNew(() => {
                try {
                    var Authors = serviceAuthor.GetAuthorsDaily().Result;
                    carouselViewDailyWriters.IsSwipeEnabled = false;
                    MainThread.BeginInvokeOnMainThread(() => {
                        foreach (ModelAuthorDaily item in Authors) {
                            AuthorList.Add(item);
                        }
                    });
                    carouselViewDailyWriters.IsSwipeEnabled = true;
                    carouselViewDailyWriters.Position = 0;
                } catch (Exception e) {
                    Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
                }
            });
        }

        /// <summary>
        /// Instagram and YouTube links open in the external browser. Any other article has its
        /// details fetched off the main thread, takes the tapped item's favourite state, and opens
        /// in PageNewsDetails. An OnClose handler carries the page's final favourite choice back to
        /// the list item and the stored favourites.
        /// </summary>
        public async Task GetNewsDetails(ModelArticle Article, Color Selected, Color BackGround) {
            try {
                #region Web
                if (Article.Link.Contains("instagram.com") || Article.Link.Contains("youtube.com")) {
                    Uri uri = new Uri(Article.Link);
                    await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
                    return;
                }
                #endregion
                // Waits for the detail fetch off the main thread.
                var Content = await Task.Run(() => service.GetArticleDetailsById(Article.Id));
                Content.IsFavorite = Article.IsFavorite;
                PageNewsDetails page = new PageNewsDetails(Content);
                INavigation nav = Application.Current.MainPage.Navigation;
                // When the page closes as a favourite, the IsFavorite check stops the same article
                // from being added and written twice if it was already a favourite.
                page.OnClose +=  (object? sender, bool isFavorite) => {
                    if (isFavorite) {
                        if (!Article.IsFavorite) {
                            readarticles.Add(Article);
                            Article.IsFavorite = true;
                            serviceFavorite.WriteFavorites(readarticles);
                        }
                    } else {
                        // RemoveAll's count avoids an unneeded write when the article was not a
                        // favourite.
                        Article.IsFavorite = false;
                        if (readarticles.RemoveAll(a => a.Id == Article.Id) > 0) {
                            serviceFavorite.WriteFavorites(readarticles); 
                        }
                    }
                };
                await nav.PushAsync(page);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Chooses the target by comparing PostType exactly, including case, so "Köşe yazısı" must
        /// match with a lower-case y. Any other PostType value falls through to default and does
        /// nothing.
        /// </summary>
        public async Task GetHeadLineDetails(ModelHeadLine HeadLine, Color Selected, Color BackGround) {
            try {
                switch (HeadLine.PostType) {
                    #region Haber 
                    case "Haber": {
                        // This branch matches any link containing "youtube", not only youtube.com,
                        // and opens it externally.
                        if (HeadLine.Link.Contains("youtube") || HeadLine.Link.Contains("instagram.com")) {
                            Uri uri = new Uri(HeadLine.Link);
                            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
                            return;
                        }
                        // The favourites list holds ModelArticle objects, so the headline is
                        // turned into one. Title, Summary and PublishDate are copied from the
                        // fetched details so that a saved favourite carries them.
                        ModelArticle Article = new ModelArticle();
                        Article.Id = HeadLine.Id;
                        Article.IsFavorite = HeadLine.IsFavorite;
                        var Content = await Task.Run(() => service.GetArticleDetailsById(Article.Id));
                        Content.IsFavorite = Article.IsFavorite;
                        Article.Title = Content.Title;
                        Article.Summary = Content.Summary;
                        Article.PublishDate = Content.PublishDate;
                        PageNewsDetails page = new PageNewsDetails(Content);
                        INavigation nav = Application.Current.MainPage.Navigation;
                        // Works like the OnClose handler in GetNewsDetails, but also mirrors the
                        // result into HeadLine.IsFavorite so the headline item's state follows.
                        page.OnClose += (object? sender, bool isFavorite) => {
                            if (isFavorite) {
                                if (!Article.IsFavorite) {
                                    readarticles.Add(Article);
                                    Article.IsFavorite = true;
                                    serviceFavorite.WriteFavorites(readarticles);
                                    HeadLine.IsFavorite = true;
                                }
                            } else {
                                HeadLine.IsFavorite = false;
                                if (readarticles.RemoveAll(a => a.Id == Article.Id) > 0) {
                                    serviceFavorite.WriteFavorites(readarticles);
                                }
                            }
                        };
                        await nav.PushAsync(page);
                        break;
                    }
                    #endregion
                    #region Köşe Yazısı
                    case "Köşe yazısı": {
                        // Column articles open in PageArticleDetails with an empty string as the
                        // second argument, where GetAuthorArticle passes the writer's Id.
                        ModelArticle Article = new ModelArticle();
                        Article.Id = HeadLine.Id;
                        Article.Title = HeadLine.Title;
                        PageArticleDetails page = new PageArticleDetails(Article,"");
                        await Application.Current.MainPage.Navigation.PushAsync(page);
                        break;
                    }
                    #endregion
                    #region Galeri
                    case "Galeri": {
                        // Galleries are loaded through serviceGallery and keep the headline's
                        // favourite state. No OnClose handler is attached in this branch.
                        var Content = await Task.Run(() => serviceGallery.GetArticleDetailsById(HeadLine.Id));
                        Content.IsFavorite = HeadLine.IsFavorite;
                        PageGalleryDetails page = new PageGalleryDetails(Content);
                        await Application.Current.MainPage.Navigation.PushAsync(page);
                        break;
                    }
                    #endregion 
                    #region Advertorial & Youtube
                    case "Advertorial":
                    case "Youtube":
                    {
                        // Advertorial and Youtube items always open their link in the external
                        // browser.
                        Uri uri = new Uri(HeadLine.Link);
                        await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
                        break;
                    }
                    #endregion 
                    default:
                        break;
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// GetNewsList is started and not awaited, so IsRefreshing goes back to false almost at
        /// once while the loaders keep running. When a new snapshot has arrived since the last
        /// refresh, the older last-minute items are loaded once in the background.
        /// </summary>
        private void RefreshView_Refresh(object? sender, EventArgs e) {
            try {
                GetNewsList();
                if (!isUpdateWritten) {
                    GetRemainingNewsOfLastMinutesOnMain();
                    isUpdateWritten = true;
                }
                refreshView.IsRefreshing = false;
            } catch (Exception ex) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        /// <summary>
        /// Stamps TimeOfFetch, reloads favourites, and starts six loaders on the thread pool. Only
        /// the last loader is awaited. Each loader picks its source in the order MainData, cache
        /// file, service call, and hands the result to the main thread for merging.
        /// </summary>
        public async Task GetNewsList() {
            try {
                TimeOfFetch = DateTime.Now;

                readarticles = serviceFavorite.ReadFavorites();

                // Top headlines are merged into the carousel collection, keeping at most 20.
                _ = Task.Run(() => {
                    List<ModelHeadLine> headline;
                    if (MainData != null) {
                        headline = MainData.Headline;
                    } else {
                        if (File.Exists(pathHeadline)) {
                            headline = serviceHeadLine.GetArticlesFromCache(pathHeadline);
                        } else {
                            headline = serviceHeadLine.GetHeadLinesByCategory(ServiceHeadLine.HeadLineTypes.Manşet).Result;
                            serviceHeadLine.WriteArticlesToCache(headline, pathHeadline);
                        }
                    }

                    MainThread.BeginInvokeOnMainThread(() => {
                        UpdateHeadLine(headline, TopHeadLineList, 0, 20);
                    });
                });

                // Side headlines. When MainData is null this loader calls the service for both
                // categories and writes both cache files; it does not read those files.
                _ = Task.Run(() => {
                    List<ModelHeadLine> headlineTR;
                    List<ModelHeadLine> headlineT, headlineR;
                    if (MainData != null) {
                        headlineT = MainData.HeadlineT;
                        headlineR = MainData.HeadlineR;
                        // Concat keeps all top items before the right items. For example, 4 top
                        // and 5 right give 9 items, and UpdateHeadLine with End 6 keeps the 4 top
                        // items and the first 2 right items.
                        headlineTR = headlineT.Concat(headlineR).ToList();
                    } else {
                        headlineT = serviceHeadLine.GetHeadLinesByCategory(ServiceHeadLine.HeadLineTypes.Üst).Result;
                        serviceHeadLine.WriteArticlesToCache(headlineT, pathHeadlineT);
                        headlineR = serviceHeadLine.GetHeadLinesByCategory(ServiceHeadLine.HeadLineTypes.SağManşet).Result;
                        serviceHeadLine.WriteArticlesToCache(headlineR, pathHeadlineR);
                        headlineTR = headlineT.Concat(headlineR).ToList();
                    }
                    MainThread.BeginInvokeOnMainThread(() => {
                        UpdateHeadLine(headlineTR, SideHeadLineList, 0, 6);
                    });
                });


                // Daily writers are replaced wholesale rather than merged. Swiping is disabled
                // while the list is rebuilt, and the position is reset to the first writer.
                _ = Task.Run((() => {
                    List<ModelAuthorDaily> Authors;

                    if (MainData != null) {
                        Authors = MainData.TodayAuthors;
                    } else if (File.Exists(pathDailyWriters)) {
                        Authors = serviceAuthor.GetAuthorsDailyFromCache(pathDailyWriters);
                    } else {
                        Authors = serviceAuthor.GetAuthorsDaily().Result;
                        serviceAuthor.WriteAuthorsDailyToCache(Authors, pathDailyWriters);
                    }

                    MainThread.BeginInvokeOnMainThread(() => {
                        carouselViewDailyWriters.IsSwipeEnabled = false;
                        AuthorList.Clear();
                        foreach (ModelAuthorDaily item in Authors) {
                            AuthorList.Add(item);
                        }
                        carouselViewDailyWriters.IsSwipeEnabled = true;
                        carouselViewDailyWriters.Position = 0;
                    });
                }));

                //PIYASA HATTI
                _ = Task.Run(() => {
                    List<ModelArticle> piyasaHatti;
                    if (MainData != null) {
                        piyasaHatti = MainData.MarketLine;
                    } else {
                        if (File.Exists(pathMarketLine)) {
                            piyasaHatti = service.GetArticlesFromCache(pathMarketLine);
                        } else {
                            // Market-line articles are fetched by a fixed category id and then
                            // cached.
                            piyasaHatti = service.GetArticlesByCategory("63cfd4c0098a41671a443235").Result;
                            service.WriteArticlesToCache(piyasaHatti, pathMarketLine);
                        }
                    }
                    // The sleeps stagger the UI updates: market after about 0.5 s, last minute
                    // after 1 s and popular after 2 s, each counted from when its data is ready.
                    Thread.Sleep(500);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Update(piyasaHatti, FinansHatti, 0, 5);
                    });
                });

                //LAST MINUTE
                _ = Task.Run(() => {
                    List<ModelArticle> mainNews;
                    if (MainData != null) {
                        mainNews = MainData.LastMinute;
                    } else {
                        if (File.Exists(pathLastMinute)) {
                            mainNews = service.GetArticlesFromCache(pathLastMinute);
                        } else {
                            // Asks for the first 20 last-minute items. The result is cached only
                            // when it is non-null and non-empty, unlike the other sections, which
                            // write whatever they get.
                            mainNews = service.GetArticlesLastMinute(0, 20).Result;
                            if (mainNews != null && mainNews.Count > 0) {
                                service.WriteArticlesToCache(mainNews, pathLastMinute);
                            }
                        }
                    }

                    Thread.Sleep(1000);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Update(mainNews, RemainingList1, 0, 20);
                    });
                });


                // The only awaited loader. The returned task completes when this one finishes,
                // regardless of the other five.
                await Task.Run(() => {
                    List<ModelArticle> topRead;
                    if (MainData != null) {
                        topRead = MainData.TopRead;
                    } else {
                        if (File.Exists(pathPopular)) {
                            topRead = service.GetArticlesFromCache(pathPopular);
                        } else {
                            topRead = service.GetArticlesMostRead().Result;
                            service.WriteArticlesToCache(topRead, pathPopular);
                        }
                        
                    }
                    Thread.Sleep(2000);
                    MainThread.BeginInvokeOnMainThread(() => {
                        Update(topRead, TopReadList, 0, 5);
                    });
                });
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Every visit fetches a new snapshot and waits for it. GetNewsOnBackGround contains no
        /// await, so its whole body, including the blocking GetHomePage call and the cache writes,
        /// runs inside this Task.Run. After that, an automatic refresh starts only when the last
        /// fetch is older than DurationOfReFecth.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args) {
            try {
                base.OnNavigatedTo(args);
                await Task.Run(() => {
                    GetNewsOnBackGround();
                });

                // For example, a fetch at 10:00:00 and a return to the page at 10:00:20 gives 20
                // seconds, which is not over 30, so the method returns without refreshing.
                if ((DateTime.Now - TimeOfFetch).TotalSeconds <= DurationOfReFecth) return;

                // Setting this shows the refresh indicator and raises Refreshing, which runs
                // GetNewsList through RefreshView_Refresh.
                refreshView.IsRefreshing = true;

                await GetAdvertisements();

            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// An async void wrapper that lets the synchronous refresh handler start the older-news
        /// load on a pool thread without waiting for it.
        /// </summary>
        public async void GetRemainingNewsOfLastMinutesOnMain() {
            await Task.Run(() => {
                GetRemainingNewsOfLastMinutes();
            });
        }

        /// <summary>
        /// Blocks its thread for 10 seconds before fetching, so the extra items arrive well after
        /// the first screen of news.
        /// </summary>
        public async Task GetRemainingNewsOfLastMinutes() {
            try {
                
                // The check uses the current count. For example, a list of 20 passes and gets the
                // older batch appended. A list that has already grown to 60 or more is left alone.
                if (RemainingList1.Count < 60) {
                    Thread.Sleep(10000);
                    // Requests older last-minute items with the arguments 20 and 60.
                    var olderNews = service.GetArticlesLastMinute(20,60).Result;

                    MainThread.BeginInvokeOnMainThread(() => {
                        // Passing olderNews.Count as End keeps AddItems inside the bounds of the
                        // list.
                        AddItems(olderNews, RemainingList1, 0, olderNews.Count);
                    });
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// The same async void pattern as GetRemainingNewsOfLastMinutesOnMain, used by the
        /// constructor to start the snapshot fetch.
        /// </summary>
        public async void GetNewsOnBackGroundOnMain() {
            await Task.Run(() => {
                GetNewsOnBackGround();
            });
        }

        /// <summary>
        /// Blocks on GetHomePage. If it throws, MainData and isUpdateWritten stay unchanged and the
        /// error is logged. On success, MainData is set before the cache writes, so GetNewsList can
        /// use it even while the files are being written.
        /// </summary>
        public async Task GetNewsOnBackGround() {
            try {
                MainData = serviceMainPage.GetHomePage().Result;
                isUpdateWritten = false;
                Task.Delay(2000);

                // Each section is written only when present, so a snapshot missing a section
                // leaves that section's previous cache file in place.
                if (MainData.Headline != null)
                    serviceHeadLine.WriteArticlesToCache(MainData.Headline, pathHeadline);

                if (MainData.HeadlineT != null)
                    serviceHeadLine.WriteArticlesToCache(MainData.HeadlineT, pathHeadlineT);

                if (MainData.HeadlineR!= null)
                    serviceHeadLine.WriteArticlesToCache(MainData.HeadlineR, pathHeadlineR);

                if (MainData.MarketLine != null)
                    service.WriteArticlesToCache(MainData.MarketLine, pathMarketLine);

                if (MainData.LastMinute != null)
                    service.WriteArticlesToCache(MainData.LastMinute, pathLastMinute);

                if (MainData.TopRead != null)
                    service.WriteArticlesToCache(MainData.TopRead, pathPopular);

                if (MainData.TodayAuthors != null)
                    serviceAuthor.WriteAuthorsDailyToCache(MainData.TodayAuthors, pathDailyWriters);

            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        public async Task GetAdvertisements() {
        }

        /// <summary>
        /// Appends News from index Start up to, but not including, End, and tags each item's
        /// favourite state first. End is not clamped, so it must be at most News.Count. A larger
        /// End throws partway through, keeping the items added so far, and the error is only
        /// logged.
        /// </summary>
        void AddItems(List<ModelArticle> News, ObservableCollection<ModelArticle> ToUpdate, int Start, int End) {
            try {
                for (int i = Start; i < End; i++) {
                    News[i].IsFavorite = IsInFavorites(News[i].Id);
                    ToUpdate.Add(News[i]);
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// Merges a freshly loaded list into a bound collection without changing its length. Only
        /// items newer than the current first item are added at the top, and the same number are
        /// dropped from the bottom. An empty collection is simply filled, and empty Datas changes
        /// nothing. End is clamped to Datas.Count.
        /// </summary>
        void Update(List<ModelArticle> Datas, ObservableCollection<ModelArticle> ToUpdate, int Start, int End) {
            try {
                if (Datas.Count <= 0) return;
                if (Datas.Count < End) End = Datas.Count;
                var Temp = new List<ModelArticle>();
                if (ToUpdate.Count == 0) {
                    AddItems(Datas.ToList(), ToUpdate, Start, End);
                } else {
                    // Example with End 5: ToUpdate is [C,D,E,F,G] and Datas is [A,B,C,D,E]. Temp
                    // collects A and B, then stops at C. If the current first item is not among
                    // the first End items of Datas, all of them are taken.
                    if (Datas[Start].Id != ToUpdate[0].Id) {
                        Temp.Add(Datas[Start]);
                        for (int i = Start + 1; i < End; i++) {
                            if (Datas[i].Id != ToUpdate[0].Id) {
                                Temp.Add(Datas[i]);
                            } else {
                                break;
                            }
                        }

                        // Inserting in reverse at index 0 keeps the new items' order. After
                        // removing the tail, the example becomes [A,B,C,D,E].
                        for (int i = Temp.Count - 1; i >= 0; i--) {
                            ToUpdate.Insert(0, Temp[i]);
                            // The count stays fixed, so a short collection stays short. For
                            // example, [X] merged with Temp [A,B,C] ends as [A].
                            ToUpdate.RemoveAt(ToUpdate.Count - 1);
                        }
                    }

                    // Favourite flags are recomputed for every shown item, because the favourites
                    // list was just reloaded and may differ from the last refresh.
                    foreach (var item in ToUpdate) {
                        item.IsFavorite = IsInFavorites(item.Id);
                    }
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// The headline counterpart of AddItems. It has the same no-clamp rule, so End must
        /// be at most News.Count.
        /// </summary>
        void AddHeadLines(List<ModelHeadLine> News, ObservableCollection<ModelHeadLine> ToUpdate, int Start, int End) {
            try {
                for (int i = Start; i < End; i++) {
                    News[i].IsFavorite = IsInFavorites(News[i].Id);
                    ToUpdate.Add(News[i]);
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        /// <summary>
        /// The headline version of Update, with the same fixed-length merge and clamping. It uses
        /// AddHeadLines for the first fill.
        /// </summary>
        void UpdateHeadLine(List<ModelHeadLine> Datas, ObservableCollection<ModelHeadLine> ToUpdate, int Start, int End) {
            try {
                if (Datas.Count <= 0) return;
                if (Datas.Count < End) End = Datas.Count;
                var Temp = new List<ModelHeadLine>();
                if (ToUpdate.Count == 0) {
                    AddHeadLines(Datas.ToList(), ToUpdate, Start, End);
                } else {
                    if (Datas[Start].Id != ToUpdate[0].Id) {
                        Temp.Add(Datas[Start]);
                        for (int i = Start + 1; i < End; i++) {
                            if (Datas[i].Id != ToUpdate[0].Id) {
                                Temp.Add(Datas[i]);
                            } else {
                                break;
                            }
                        }

                        for (int i = Temp.Count - 1; i >= 0; i--) {
                            ToUpdate.Insert(0, Temp[i]);
                            ToUpdate.RemoveAt(ToUpdate.Count - 1);
                        }
                    }

                    foreach (var item in ToUpdate) {
                        item.IsFavorite = IsInFavorites(item.Id);
                    }
                }
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

     
        /// <summary>
        /// Starts GotoCopyright without awaiting it. Errors in the navigation are caught and logged
        /// inside GotoCopyright.
        /// </summary>
        void ButtonCopyright_Clicked(object sender, EventArgs e) {
            try {
                GotoCopyright();
            } catch (Exception ex) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        async Task GotoCopyright() {
            try {
                PageCopyright page = new PageCopyright();
                await Application.Current.MainPage.Navigation.PushAsync(page);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }

        void ButtonKunye1_Clicked(object sender, EventArgs e) {
            try {
                GotoTagOrContacts("Künye - Dünya.com", false);
            } catch (Exception ex) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        void ButtonKunye2_Clicked(object sender, EventArgs e) {
            try {
                GotoTagOrContacts("Künye - Dünya Gazetesikhmm", true);
            } catch (Exception ex) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        /// <summary>
        /// Opens PageTag with the given title and the boolean that the callers pass to choose what
        /// the page shows.
        /// </summary>
        public async Task GotoTagOrContacts(string Title, bool TagOrContacts) {
            try {
                PageTag page = new PageTag(Title, TagOrContacts);
                await Application.Current.MainPage.Navigation.PushAsync(page);
            } catch (Exception e) {
                Engines.Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, e);
            }
        }






        /// <summary>
        /// The sender is the templated border that owns the recognizer, and its BindingContext is
        /// the bound item. A tap whose context is not a ModelHeadLine is ignored. The detail call
        /// is not awaited, and its errors are logged inside it.
        /// </summary>
        private void OnTopHeadLineTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelHeadLine tappedItem) {
                GetHeadLineDetails(tappedItem, null, null);
            }
        }

        /// <summary>
        /// Opens the tapped writer's latest post through GetAuthorArticle.
        /// </summary>
        private void OnDailyWriterTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelAuthorDaily tappedItem) {
                GetAuthorArticle(tappedItem);
            }
        }

        /// <summary>
        /// Side headlines share the PostType dispatch in GetHeadLineDetails with the top carousel.
        /// </summary>
        private void OnSideHeadLineTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelHeadLine tappedItem) {
                GetHeadLineDetails(tappedItem, null, null);
            }
        }

        /// <summary>
        /// Market and news items pass the read-item and background colours. Popular items below
        /// pass the top-read pair instead.
        /// </summary>
        private void OnMarketItemTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelArticle tappedItem) {
                GetNewsDetails(tappedItem, Engines.Utils.ColorArticletListItemsRead, Engines.Utils.ColorBackGroundAll);
            }
        }

        private void OnNewsItemTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelArticle tappedItem) {
                GetNewsDetails(tappedItem, Engines.Utils.ColorArticletListItemsRead, Engines.Utils.ColorBackGroundAll);
            }
        }

        private void OnTopReadTapped(object? sender, TappedEventArgs e) {
            if ((sender as View)?.BindingContext is ModelArticle tappedItem) {
                GetNewsDetails(tappedItem, Engines.Utils.ColorBackGroundTopReadTitle, Engines.Utils.ColorBackGroundTopRead);
            }
        }
    }
}
