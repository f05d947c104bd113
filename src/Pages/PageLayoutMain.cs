/*
 * Builds a page frame with a horizontally scrolling rate ticker on top, an ad area, a title, a
 * content area and a six-button bottom bar, then animates the ticker while the page is shown. The
 * constructor lays out the grid and the buttons, and OnNavigatedTo calls StartHeaderScrolling,
 * which loads rates through GetStocks and starts a 4-second timer. On each tick, Timer_Elapsed
 * moves the ticker to its next Image through Scroll, and after about fifty ticks it asks GetStocks
 * to refresh the label texts in place. The counters and the isRunning flag are shared between the
 * timer thread and main-thread callbacks, and OnNavigatedFrom stops the timer.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using System.Reflection;

namespace Lornezo.Pages
{
    public class PageLayoutMain : ContentPage
    {
        private readonly ServiceRateLine service = new();
        private List<ButtonItems> btnItems;
        public Grid Full;
        public StackLayout PageMain;
        public Label PageTitle;
        private System.Timers.Timer timer;
        /// <summary>
        /// Counts ticks since the last rate load. Timer_Elapsed raises it to 50, and GetStocks sets
        /// it back to 0 when a load or refresh finishes or fails.
        /// </summary>
        private int stockcounter;
        /// <summary>
        /// Index into elements of the next Image to scroll to. Scroll wraps it to 0 when it reaches
        /// total.
        /// </summary>
        private int counter;
        /// <summary>
        /// Number of Image elements found in the ticker when scrolling last started.
        /// </summary>
        private int total;
        /// <summary>
        /// Image descendants of headerScroll, in visual-tree order, that Scroll steps through. It
        /// stays null until StartHeaderScrolling runs.
        /// </summary>
        private List<IVisualTreeElement> elements;
        private ScrollView headerScroll;
        private HorizontalStackLayout hLayout;
        /// <summary>
        /// True from the start of a GetStocks load until its main-thread callback or catch clears
        /// it, so a tick that fires in between does not start a second load.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Set at the end of StartHeaderScrolling. Until then, the catch blocks that check it
        /// swallow exceptions without logging them.
        /// </summary>
        public bool IsInitCompleted;
        private bool IsAddEnabled;
        private ModelAdvertisement topAds;
        private Border borderAds;
        private WebView webViewAds;
        /// <summary>
        /// A single group of Normal and Pressed states. The constructor fills it and GetItemBottom
        /// attaches it to each bar button, so a pressed button shrinks to 70 percent of its size.
        /// </summary>
        public VisualStateGroup VisualStateGroup;

        /// <summary>
        /// Builds one bottom-bar cell: a borderless Border holding an ImageButton, with a small
        /// bold caption under it when labeltext is not empty. The height argument sets the cell
        /// width and, minus 5, the Border height; for the home item, 56 gives a 56-wide cell with a
        /// 51-high icon. VisualStateGroup must already exist, because this method attaches it.
        /// </summary>
        private VerticalStackLayout GetItemBottom(string labeltext, string imagesource, int height, Thickness margin, EventHandler functionname)
        {
            var outer = new VerticalStackLayout
            {
                Margin = margin,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = height
            };

            var btn = new ImageButton
            {
                Source = imagesource,

            };

            var btnBorder = new Border()
            {
                HeightRequest = height - 5,
                StrokeThickness = 0,
                 Content = btn 
            };

            btn.Clicked += functionname;
            outer.Children.Add(btnBorder);

            // The home entry passes an empty title, so only its icon is shown.
            if (labeltext != "")
            {
                var namelbl = new Label
                {
                    Text = labeltext,
                    FontSize = 7,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontFamily = Utils.ProgramFontName, 
                    Margin = new Thickness(0,5,0,0) 
                };
                outer.Children.Add(namelbl);
            }

            VisualStateManager.SetVisualStateGroups(btn, new VisualStateGroupList { VisualStateGroup });

            return outer;
        }

        public PageLayoutMain()
        {
            try
            { 
                Title = Utils.ProgramTitle; 
                BackgroundColor = Utils.ColorBackGroundAll;


                // The timer is only configured and started in StartHeaderScrolling, so a page that
                // is built but never shown does not tick.
                timer = new System.Timers.Timer();

                // The order of this list sets the bottom-bar columns from left to right.
                btnItems =
                [
                    new ButtonItems() { Title = "", Image = "d_anasayfa.png", Height = 56, Margin = new Thickness(10, 5, 0, 0), Function = btnHome_Clicked },
                    new ButtonItems() { Title = "TÜM HABERLER", Image = "d_menu.png", Height = 40, Margin = new Thickness(10, 5, 0, 0), Function = btnAllNews_Clicked },
                    new ButtonItems() { Title = "SON DAKİKA", Image = "d_sondakika3.png", Height = 40, Margin = new Thickness(10, 5, 0, 0), Function = btnLastMinute_Clicked },
                    new ButtonItems() { Title = "PİYASALAR", Image = "d_piyasalar3.png", Height = 40, Margin = new Thickness(10, 5, 0, 0), Function = btnMarkets_Clicked },
                    new ButtonItems() { Title = "YAZARLAR", Image = "d_yazarlar3.png", Height = 40, Margin = new Thickness(10, 5, 0, 0), Function = btnAuthors_Clicked },
                    new ButtonItems() { Title = "DÜNYA'M", Image = "d_dunyam3.png", Height = 40, Margin = new Thickness(10, 5, 10, 0), Function = btnMyWorld_Clicked }
                ];

                // Rows from the top: 0 is the header stack with the ticker, separator and ad; 2 is
                // the page title; 3 is the star-sized content area that takes the leftover height;
                // 4 is a red rule; 5 is the bottom bar.
                Full = new Grid
                {
                    RowDefinitions =
                     [
                         new RowDefinition { Height = GridLength.Auto },
                         new RowDefinition { Height = GridLength.Auto },
                         new RowDefinition { Height = GridLength.Auto },
                         new RowDefinition { Height = GridLength.Star },
                         new RowDefinition { Height = GridLength.Auto },
                         new RowDefinition { Height = GridLength.Auto }
                     ]
                };

                // Horizontal only and with no visible scroll bar; Scroll's animation moves it to
                // each rate in turn.
                headerScroll = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never };
                var mainV = new VerticalStackLayout();

                hLayout = new HorizontalStackLayout()
                {
                    HeightRequest = 70, BackgroundColor = Utils.ColorBackGroundAll,
                };

                // Tapping anywhere on the ticker pushes a markets page onto the current navigation
                // stack.
                hLayout.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new PageMarkets("Piyasalar"));
                    })
                });

                headerScroll.Content = hLayout;
                mainV.Children.Add(headerScroll);
                mainV.Children.Add(new BoxView { HeightRequest = 3, BackgroundColor = Utils.ColorBackGroundProgramTitle });
                
                Grid.SetRow(mainV, 0);
                Full.Children.Add(mainV);

                borderAds = new Border()
                {
                    BackgroundColor = Utils.ColorBackGroundAll,
                    Stroke = Utils.ColorBackGroundAll,
                };

              // The ad's visibility and its source both follow IsAddEnabled as it stands at this
              // point in the constructor.
              borderAds.IsVisible = IsAddEnabled;

                // InputTransparent keeps the web view from taking taps, so they reach the Border's
                // tap recognizer, which opens the ad link.
                webViewAds = new WebView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    InputTransparent = true,
                };

                if (IsAddEnabled)
                {
                    var url = new UrlWebViewSource() { Url = topAds.iframe_url };
                    webViewAds.Source = url;
                }

                // Opens topAds.link in the external browser. The returned task is discarded, and
                // GoToAdsLink logs its own failures.
                borderAds.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        _ = GoToAdsLink(topAds.link);
                    })
                });

                borderAds.Content = webViewAds;
                Grid.SetRow(borderAds, 1);
                mainV.Children.Add(borderAds);


                PageTitle = new Label
                {
                    Margin = new Thickness(10, 7, 0, 7),
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontFamily = Utils.ProgramFontName,
                    Text = "Title",
                    TextColor = Utils.ColorFontRed, 
                };
                Grid.SetRow(PageTitle, 2);
                Full.Children.Add(PageTitle);

                PageMain = new StackLayout
                {

                };

                Grid.SetRow(PageMain, 3);
                Full.Children.Add(PageMain);

                var line = new BoxView { HeightRequest = 2, BackgroundColor = Utils.ColorFontRed }; ;

                Full.Children.Add(line);

                // Setting the row after adding the child still places it in row 4, because Grid
                // reads the attached row value at layout time.
                Grid.SetRow(line, 4);

                // Six equal star columns, one per btnItems entry, so each button cell gets a sixth
                // of the bar's width.
                var navBar = new Grid()
                {
                    BackgroundColor = Utils.ColorBackGroundAll,
                    ColumnDefinitions =
                    [
                        new ColumnDefinition { Width = GridLength.Star },
                             new ColumnDefinition { Width = GridLength.Star },
                             new ColumnDefinition { Width = GridLength.Star },
                             new ColumnDefinition { Width = GridLength.Star },
                             new ColumnDefinition { Width = GridLength.Star },
                             new ColumnDefinition { Width = GridLength.Star }
                    ]
                };

                Grid.SetRow(navBar, 5);

                // This group must exist before the loop below, because GetItemBottom attaches it
                // to every button.
                VisualStateGroup = new VisualStateGroup { Name = "CommonStates" };
                VisualState normalState = new() { Name = "Normal" };
                normalState.Setters.Add(new Setter() { Property = VisualElement.ScaleProperty, Value = 1 });

                VisualState pressedState = new() { Name = "Pressed" };
                pressedState.Setters.Add(new Setter() { Property = VisualElement.ScaleProperty, Value = .7 });

                VisualStateGroup.States.Add(normalState);
                VisualStateGroup.States.Add(pressedState);

                for (int i = 0; i < btnItems.Count; i++)
                {
                    // Each cell takes its click handler from the Function of its list entry.
                    var barItem = GetItemBottom(btnItems[i].Title, btnItems[i].Image, btnItems[i].Height, btnItems[i].Margin, btnItems[i].Function);
                    Grid.SetColumn(barItem, i);
                    navBar.Children.Add(barItem);
                }

                Full.Children.Add(navBar);
            }

            catch (Exception ex)
            {
                // IsInitCompleted is still false while the constructor runs, so a failure here is
                // swallowed without a log entry.
                if (IsInitCompleted)
                { 
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Scrolling starts each time the page is navigated to, and stops when it is left.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            try
            {  
                // Runs on every arrival, including a return to this page; StartHeaderScrolling
                // rebinds the timer handler and re-collects the Image list each time.
                StartHeaderScrolling();
                base.OnNavigatedTo(args);
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
        {
            // A hidden page neither scrolls nor refreshes its ticker.
            timer.Stop();
            base.OnNavigatedFrom(args);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this handler reaches
        /// controls only through the MainThread calls in Scroll and GetStocks. In a trace,
        /// stockcounter climbs from 0 to 50 over fifty ticks, and the 51st tick sees 50 and starts
        /// a refresh that resets it to 0, about once every 204 seconds at 4000 ms.
        /// </summary>
        private async void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {

                // While a refresh is skipped or still running, stockcounter stays at 50, so every
                // later tick calls GetStocks again; its isRunning check drops the overlapping
                // calls.
                if (stockcounter >= 50)
                {
                    _ = Task.Run(() => GetStocks(true));
                }
                else
                {
                    stockcounter++;
                }

                // Scroll runs on every tick, including ticks that start a refresh.
                Scroll();
            }

            catch (Exception ex)
            {
                // Any exception stops the ticker until the next OnNavigatedTo restarts the timer.
                timer.Stop();
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Starts a 3-second eased scroll of the ticker to the Image at counter, then advances
        /// counter. With three images, counter goes 0, 1, 2 on successive ticks, and the next tick
        /// sees counter == total and scrolls back to image 0.
        /// </summary>
        private void Scroll()
        {
            try
            {
                if (counter == total)
                {
                    counter = 0;
                }

                // A missing or empty list skips the tick and leaves counter unchanged, for example
                // when the ticker had no images yet when StartHeaderScrolling collected them.
                if (elements == null || elements.Count <= 0 || elements.Count < counter)
                {
                    return;
                }

                // The lookup and counter++ run on the timer thread. Only the position calculation
                // and the animation are sent to the main thread, and that call is not awaited.
                var target = elements[counter] as Image;
                MainThread.InvokeOnMainThreadAsync(new Action(() =>
                {
                    var point = headerScroll.GetScrollPositionForElement(target, ScrollToPosition.Start);

                    // On iOS the vertical target is forced to 0, so the animation moves only along
                    // the horizontal axis.
                    if(DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        point.Y = 0;
                    }

                    // The callback gets x running from the current ScrollX to the target X and
                    // jumps the view there without its own animation, so the SinInOut easing given
                    // at commit shapes the motion.
                    var headerLeftScrollAnimation = new Animation(
                            callback: x => { headerScroll.ScrollToAsync(x, point.Y, false); },
                            start: headerScroll.ScrollX,
                            end: point.X,
                            easing: null,
                            finished: null
                        );

                    // A 3000 ms run at a 16 ms frame rate ends inside the 4000 ms timer interval.
                    // The owner and the name tie the animation to this page.
                    headerLeftScrollAnimation.Commit(
                        owner: this,
                        name: "Scroll",
                        length: 3000,
                        rate: 16u,
                        easing: Easing.SinInOut,
                        finished: null,
                        repeat: null
                        );
                }));
                counter++;
            }

            catch (Exception ex)
            {
                if(IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// A rate's label text: name, price and percent on three lines. The build and the refresh
        /// both write it, so a refresh can tell a changed rate by its text.
        /// </summary>
        private static string RateText(ModelRatesLine rate) => rate.Name + "\n" + rate.Price + "\n(" + rate.Percent + "%)";

        /// <summary>
        /// Loads rates from the service and either builds the ticker (isUpdate false) or rewrites
        /// changed entries in place (isUpdate true). isRunning is set before the load and cleared
        /// in each main-thread callback or in the catch, so it covers the whole operation. While
        /// App.IsSleep is true, nothing is loaded and stockcounter keeps its value.
        /// </summary>
        private async Task GetStocks(bool isUpdate)
        {
            try
            {
                if(App.IsSleep)
                {
                    return;
                }

                if (isRunning)
                { 
                    return;
                }

                isRunning = true;
                var rates = await service.GetRates();

                if (isUpdate)
                {
                   // hLayout holds pairs, an Image at even index k and its Label at k + 1. With k
                   // = 2 * i, rate 0 uses children 0 and 1, and rate 1 uses children 2 and 3. This
                   // assumes the rate list keeps the order and count it had on first build. A pair
                   // is rewritten when its text, as the first build writes it, has changed.
                   await MainThread.InvokeOnMainThreadAsync(new Action(() =>
                   {
                       int k = 0; 
                       for (int i = 0;i < rates.Count; i++)
                       {
                            var lbl = hLayout.Children[k + 1] as Label;
                            string text = RateText(rates[i]);

                            if (lbl.Text != text)
                            {
                                var img = hLayout.Children[k] as Image;

                                // Only "down" selects the down arrow; any other value, null
                                // included, shows the up arrow.
                                if(rates[i].UpDown == "down")
                                {
                                    img.Source = "down.png";
                                }
                                else
                                {
                                    img.Source = "up.png";
                                }

                                lbl.Text = text;
                            }

                            k = k + 2;
                       }

                        // The flags reset only after the loop, so ticks that fire during a refresh
                        // return at the isRunning check.
                        stockcounter = 0;
                        isRunning = false;
                   }));

                    return;
                }

                // First build. Each rate adds its arrow Image and then its Label, which is the
                // pair order that the update branch indexes.
                MainThread.InvokeOnMainThreadAsync(new Action(() =>
                {
                    // If the ticker is already built, nothing is added. This prevents a second set
                    // of pairs when the page is shown again; the next refresh may still run.
                    if(hLayout.Children.Count > 0)
                    {
                        isRunning = false;
                        return;
                    }

                    foreach (var rate in rates)
                    {
                        var img = new Image();

                        if(rate.UpDown == "down")
                        {
                            img.Source = "down.png";
                        }
                        else
                        {
                            img.Source = "up.png";
                        }

                        // These arrow Images are the targets Scroll steps through once
                        // StartHeaderScrolling collects them into elements.
                        img.HeightRequest = 14;
                        img.WidthRequest = 14;
                        img.Margin = new Thickness(0, 2, 0, 0);

                        var lbl = new Label()
                        {
                            Text = RateText(rate),
                            HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                            VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                            Margin = new Thickness(10, 3, 20, 3),
                            FontSize = 14,

                            FontAttributes = FontAttributes.Bold,
                            FontFamily = Utils.ProgramFontName,
                            TextColor = Utils.ColorFontBlack,
                        };

                        hLayout.Children.Add(img);
                        hLayout.Children.Add(lbl);
                    }
                    stockcounter = 0;
                    isRunning = false;
                }));
            }
            catch (Exception ex)
            {
                // Resetting both here lets the next tick or navigation start a fresh load after a
                // failure.
                stockcounter = 0;
                isRunning = false;

                if(IsInitCompleted)
                { 
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Starts the first rate load without waiting for it, then runs a repeating 4000 ms timer
        /// and takes a snapshot of the ticker's Image children for Scroll. The snapshot is taken
        /// right after the load is requested, so it holds whatever images hLayout contains at that
        /// moment.
        /// </summary>
        public void StartHeaderScrolling()
        {
            try
            {
                _ = GetStocks(false);
                timer.Interval = 4000;
                timer.AutoReset = true;
                // Taken off first, so the handler is on the timer once however often the page is
                // shown.
                timer.Elapsed -= Timer_Elapsed;
                timer.Elapsed += Timer_Elapsed;
                timer.Enabled = true;
                timer.Start();
                // GetType() == typeof(Image) keeps exact Image instances only, not subclasses, and
                // total fixes the point where counter wraps.
                elements = headerScroll.GetVisualTreeDescendants().ToList().FindAll(x => x.GetType() == typeof(Image));
                total = elements.Count;

                // From here on, exceptions in this class's handlers are logged.
                IsInitCompleted = true;
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Switches the Shell to the home route. The leading /// makes it an absolute route, and
        /// false turns off the transition animation. The navigation task is discarded, so the
        /// handler returns at once.
        /// </summary>
        private async void btnHome_Clicked(object sender, EventArgs e)
        {
            try
            { 
                _ = Shell.Current.GoToAsync("///anasayfa", false);
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Works like the home button, for this button's own absolute route, without animation.
        /// </summary>
        private async void btnMyWorld_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ = Shell.Current.GoToAsync("///dunyam", false); 
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Works like the home button, for the markets route.
        /// </summary>
        private async void btnMarkets_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ = Shell.Current.GoToAsync("///piyasalar", false); 
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Works like the home button, for this button's own route.
        /// </summary>
        private async void btnLastMinute_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ = Shell.Current.GoToAsync("///sondakika", false); 
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Works like the home button, for this button's own route.
        /// </summary>
        private async void btnAuthors_Clicked(object sender, EventArgs e)
        {
            try
            {
          _ = Shell.Current.GoToAsync("///gununyazarlari", false);
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Works like the home button, for this button's own route.
        /// </summary>
        private async void btnAllNews_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ = Shell.Current.GoToAsync("///tumhaberler", false);
            }

            catch (Exception ex)
            {
                if (IsInitCompleted)
                {
                    var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                    Logs.LogException(className, ex);
                }
            }
        }

        /// <summary>
        /// Parses link into a Uri and opens it in the system browser, outside the app. A null or
        /// malformed link makes the Uri constructor throw. That exception is always logged here,
        /// without the IsInitCompleted check the other handlers use.
        /// </summary>
        public async Task GoToAdsLink(string link)
        { 
            try
            {

                var webURL = new Uri(link);
                await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(webURL, BrowserLaunchMode.External); 
            }

            catch (Exception ex)
            {
                var className = MethodBase.GetCurrentMethod().DeclaringType.FullName;
                Logs.LogException(className, ex);
            }
        }

        public async Task GetAdvertisements()
        {
        }
    }
}
