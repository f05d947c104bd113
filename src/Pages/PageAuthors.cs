/*
 * Shows a scrollable list of author cards inside a pull-to-refresh view, with two buttons above it
 * that switch to other Shell routes. Opening the page or pulling down raises the refresh event,
 * which fetches authors from the service off the main thread and passes them to Update. Update
 * fills, replaces or merges the bound AuthorList, using tosearch as the record of the previous
 * response. Tapping a card opens an articles page for that author.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;

namespace Lornezo.Pages;

public class PageAuthors : PageLayoutMain
{
    /// <summary>
    /// Items source of the card stack, so each add, remove or indexed replace here adds, removes or
    /// rebinds a card on screen.
    /// </summary>
    private ObservableCollection<ModelAuthor> AuthorList = new ObservableCollection<ModelAuthor>();
    /// <summary>
    /// Scratch list for a merge, cleared at its start, holding the received authors whose Id was
    /// not in the previous response.
    /// </summary>
    private ObservableCollection<ModelAuthor> toadd = new ObservableCollection<ModelAuthor>();
    private List<ModelAuthor> tosearch = new List<ModelAuthor>();
    private ServiceAuthor service = new ServiceAuthor();
    /// <summary>
    /// Kept as a field because OnNavigatedTo starts a refresh through it and RefreshView_Refresh
    /// ends one.
    /// </summary>
    private RefreshView refreshView = new RefreshView();
    /// <summary>
    /// If any step throws, the exception is logged and the remaining steps are skipped, so the page
    /// content may not be set.
    /// </summary>
    public PageAuthors(string Title)
    {
        try
        {
            ScrollView scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start
            };
            var content = new VerticalStackLayout
            {
                Margin = new Thickness(0, 10, 0, 0)
            };
            // Each author becomes a bordered grid: the image fills column 0 across all four rows,
            // and column 1 holds the name, email, a divider line and the latest post title in rows
            // 0 to 3.
            DataTemplate Author = new DataTemplate(() =>
            {
                var border = new Border
                {
                    Margin = new Thickness(10, 2, 10, 2)
                };
                // A recognizer is created for each card, and its handler reads the author from the
                // card's binding context, which the bindable layout sets to the item.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += Author_Tapped;

                border.GestureRecognizers.Add(tapGesture);
                var grid = new Grid
                {
                    Margin = new Thickness(12, 5, 0, 5),
                    ColumnSpacing = 25,
                    ColumnDefinitions = new ColumnDefinitionCollection{
                        new ColumnDefinition{Width=GridLength.Auto},
                        new ColumnDefinition{Width=GridLength.Star}
                    },
                    RowDefinitions = new RowDefinitionCollection{
                        new RowDefinition { Height= GridLength.Auto},
                        new RowDefinition { Height= GridLength.Auto},
                        new RowDefinition { Height= GridLength.Auto},
                        new RowDefinition { Height= GridLength.Auto}
                    }
                };

                var img = new Image
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Source = new UriImageSource
                    {
                        CachingEnabled = true,
                        CacheValidity = TimeSpan.FromDays(1)
                    }
                };
                // Nested path: the value is read from the author's Image member and then from its
                // Url.
                img.SetBinding(Image.SourceProperty, "Image.Url");
                Grid.SetRowSpan(img, 4);
                Grid.SetColumn(img, 0);
                Grid.SetRow(img, 0);
                grid.Children.Add(img);

                // The 30-unit top margin moves the name down within the row next to the 100-unit
                // image.
                var lblName = new Label
                {
                    Margin = new Thickness(0, 30, 0, 0),
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    FontFamily = Utils.ProgramFontName
                };
                lblName.SetBinding(Label.TextProperty, nameof(ModelAuthor.Name));
                Grid.SetColumn(lblName, 1);
                Grid.SetRow(lblName, 0);
                grid.Children.Add(lblName);

                var lblEmail = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = Utils.ProgramFontName
                };
                lblEmail.SetBinding(Label.TextProperty, nameof(ModelAuthor.Email));
                Grid.SetColumn(lblEmail, 1);
                Grid.SetRow(lblEmail, 1);
                grid.Children.Add(lblEmail);

                var line = new BoxView
                {
                    HeightRequest = 1.5,
                    BackgroundColor = Colors.Black,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                Grid.SetColumn(line, 1);
                Grid.SetRow(line, 2);
                grid.Children.Add(line);

                var lblPost = new Label
                {
                    Margin = new Thickness(0, 3, 5, 0),
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontFamily = Utils.ProgramFontName,
                    LineBreakMode=LineBreakMode.TailTruncation,
                    MaxLines=2
                };
                // Nested path into the author's LastPost, shown in two lines at most with the end
                // cut off.
                lblPost.SetBinding(Label.TextProperty, "LastPost.Title");
                Grid.SetColumn(lblPost, 1);
                Grid.SetRow(lblPost, 3);
                grid.Children.Add(lblPost);

                border.Content = grid;
                return border;})
            ;

            var authorsLayout = new VerticalStackLayout
            {
                Margin = new Thickness(0, 10, 0, 0)
            };

            // With the template set and an observable collection as the source, the layout adds,
            // removes and rebinds cards as AuthorList changes, with no manual redraw.
            BindableLayout.SetItemTemplate(authorsLayout, Author);

            BindableLayout.SetItemsSource(authorsLayout, AuthorList);

            // Two columns of one star each split the width equally between the two buttons.
            var buttonGrid = new Grid
            {
                Margin = new Thickness(10,10,10,20),
                ColumnDefinitions = new ColumnDefinitionCollection{
                    new ColumnDefinition(){Width= new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width= new GridLength(1,GridUnitType.Star)}
                }
            };
            var dailyAuthors = new Button()
            {
                FontAttributes=FontAttributes.Bold,
                BackgroundColor = Utils.ColorFontBlack,
                TextColor = Colors.White,
                FontFamily = Utils.ProgramFontName,
                CornerRadius = 6,
                Margin = new Thickness(5,0,5,0),
                FontSize=16,
                Text = "Günün Yazarları"
            };
            dailyAuthors.Clicked += btnLeft_Clicked;

            var allAuthors = new Button()
            {
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Colors.White,
                TextColor = Colors.Black,
                FontFamily = Utils.ProgramFontName,
                CornerRadius = 6,
                Margin = new Thickness(5, 0, 5, 0),
                FontSize = 16,
                Text = "Tüm Yazarlar",
                BorderColor = Utils.ColorFontBlack,
                BorderWidth=1
            };
            allAuthors.Clicked += btnRight_Clicked;

            Grid.SetColumn(dailyAuthors, 0);
            buttonGrid.Children.Add(dailyAuthors);
            Grid.SetColumn(allAuthors, 1);
            buttonGrid.Children.Add(allAuthors);


            content.Add(buttonGrid);
            content.Add(authorsLayout);
            scrollView.Content = content;
            // Both the pull gesture and OnNavigatedTo reach the loader through this one handler.
            refreshView.Refreshing += RefreshView_Refresh;
            refreshView.Content = scrollView;

            PageTitle.Text = Utils.ToUpper(Title);

            // PageMain, PageTitle and Full come from the base layout, and the refresh view is
            // placed inside PageMain.
            PageMain.Children.Add(refreshView);
            Content = Full;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }

    }

    /// <summary>
    /// Setting IsRefreshing to true raises Refreshing, so arriving at the page starts the same
    /// reload as a pull gesture and shows the spinner.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            base.OnNavigatedTo(args);
            refreshView.IsRefreshing = true;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// The three-slash prefix makes this an absolute Shell route, and false turns off the
    /// transition animation.
    /// </summary>
    private async void btnLeft_Clicked(object sender, EventArgs e)
    {
        try
        {
            Shell.Current.GoToAsync($"///gununyazarlari", false);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    private async void btnRight_Clicked(object sender, EventArgs e)
    {
        try
        {
            Shell.Current.GoToAsync($"///yazarlar", false);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// A failure in the service call is logged here and Update is skipped, so the shown list stays
    /// as it was.
    /// </summary>
    public async  Task GetAuthors()
    {
        try
        {
            // The service is waited for off the main thread, and Update runs on it once the
            // response has arrived.
            var Authors = await Task.Run(() => service.GetAuthors(0, 100));
            Update(Authors);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    private async void RefreshView_Refresh(object sender, EventArgs e)
    {
        try
        {
            // GetAuthors is awaited, so the spinner is cleared only after the data is in. The
            // delayed second half of the first load still arrives later.
            await GetAuthors();
            // Runs even when loading failed, because GetAuthors catches its own exceptions, so the
            // spinner is always cleared.
            refreshView.IsRefreshing = false;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// The author's Color is set to the read colour for the push and set back to the background
    /// colour once PushAsync completes.
    /// </summary>
    public async Task GetAuthorArticle(ModelAuthor author)
    {
        try
        {
            author.Color = Utils.ColorArticletListItemsRead;
            PageArticles page = new PageArticles(author);
            await Application.Current.MainPage.Navigation.PushAsync(page);
            author.Color = Utils.ColorBackGroundAll;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Three cases: an empty list is filled, a shorter response replaces everything, and any other
    /// response is merged by Id.
    /// </summary>
    private async void Update(List<ModelAuthor> Authors)
    {
        try
        {
            // First load: up to 40 authors appear at once and the rest after about two seconds.
            // For example, 100 received gives 40 now and 60 later, while 25 received gives all 25
            // now and the second loop adds none.
            if (AuthorList.Count == 0)
            {
                int c = Authors.Count;
                if(Authors.Count > 40)
                {
                    c = 40;
                }
                for (int i = 0; i < c; i++)
                    AuthorList.Add(Authors[i]);
                // tosearch is a copy of the last received list, and the merge below compares the
                // next response against it; it is set before the delay, so a refresh meanwhile
                // merges instead of adding every author again.
                tosearch = Authors.ToList();
                // The sleep blocks a pool thread rather than the UI, and the rest of the list is
                // added through the main thread because the collection is bound to the view.
                await Task.Run(() =>
                {
                    Thread.Sleep(2000);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        for (int i = c; i < Authors.Count; i++)
                            AuthorList.Add(Authors[i]);
                    });
                });
                return;
            }
            // When the response is shorter than what is shown, the list is rebuilt. For example,
            // 50 shown and 45 received gives exactly those 45 in response order.
            if (Authors.Count < AuthorList.Count)
            {
                AuthorList.Clear();
                foreach (var item in Authors)
                    AuthorList.Add(item);
                tosearch = Authors.ToList();
                return;
            }
            // This merge matches authors by Id against the previous response. Matched entries are
            // taken out of tosearch, unmatched new ones go to toadd, and whatever is left in
            // tosearch has disappeared and is removed from the view. For example, shown {1,2,3}
            // and received {2,3,4} give 4 appended and 1 removed, so the result is {2,3,4}.
            // Authors already shown take the new data (their latest post may have changed), and new
            // ones are added at the end whatever their position in the response.
            toadd.Clear();
            // Each received author is checked against the rest of the previous response. Removing
            // the match from tosearch inside the loop is followed at once by break, so enumeration
            // of the changed list does not go on.
            foreach (var item in Authors)
            {
                bool isrepeat = false;
                foreach (var previous in tosearch)
                {
                    if (item.Id == previous.Id)
                    {
                        isrepeat = true;
                        tosearch.Remove(previous);
                        // Indexed assignment raises a replace change, so the existing card rebinds
                        // to the new object in the same position.
                        int shown = AuthorList.IndexOf(AuthorList.FirstOrDefault(a => a.Id == item.Id));
                        if (shown >= 0) AuthorList[shown] = item;
                        break;
                    }
                }
                if (!isrepeat)
                    toadd.Add(item);
            }
            // New authors are appended only after matching has finished, so the positions looked
            // up during the scan are not shifted.
            foreach (var item in toadd)
            {
                AuthorList.Add(item);
            }
            foreach (var item in tosearch)
            {
                // By Id: the shown author may be an object of an earlier response.
                AuthorList.Remove(AuthorList.FirstOrDefault(a => a.Id == item.Id));
            }
            // Kept as a copy so the next merge compares against this response, not against the
            // list the service returned.
            tosearch = Authors.ToList();
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// The sender is the border that carries the recognizer, and a tap whose binding context is not
    /// a ModelAuthor is ignored.
    /// </summary>
    private void Author_Tapped(object? sender, TappedEventArgs e)
    {
        var author = ((View)sender)?.BindingContext as ModelAuthor;
        if (author != null)
            GetAuthorArticle(author);
    }
}
