/*
 * Shows a pull-to-refresh list of the day's authors. Each author is a card with a photo, name,
 * e-mail and latest post title, and two buttons above the list switch Shell routes. The
 * constructor builds the view tree, binds a card template to AuthorList and starts GetAuthors
 * without awaiting it. GetAuthors fetches on a worker thread and passes the result to Update on
 * the main thread. Update merges the result into AuthorList by author Id, using tosearch as the
 * snapshot of the previous result, so cards are replaced, added or removed rather than rebuilt.
 * Tapping a card opens that author's latest article.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;

namespace Lornezo.Pages
{
    public class PageAuthorsDaily : PageLayoutMain
    {
        #region Variables

        /// <summary>
        /// Items source of the card layout; every Add, Remove, Clear or index set here updates the
        /// visible cards, so it must only be changed on the main thread.
        /// </summary>
        private ObservableCollection<ModelAuthorDaily> AuthorList = [];

        /// <summary>
        /// Scratch list for one merge in Update: authors from the new result whose Id was not in
        /// the previous one.
        /// </summary>
        private ObservableCollection<ModelAuthorDaily> toadd = [];

        /// <summary>
        /// Copy of the last result received, reset at the end of every Update; during a merge,
        /// matched entries are removed from it so what remains is the authors that have left.
        /// </summary>
        private List<ModelAuthorDaily> tosearch = [];

        private ServiceAuthor service = new();

        private RefreshView refreshView = new();

        #endregion

        #region Application

        /// <summary>
        /// The fetch starts before the views exist; this is safe because its result is applied on
        /// the main thread, and the binding to AuthorList picks up items whenever they arrive.
        /// </summary>
        public PageAuthorsDaily(string Title)
        {
            try
            {
                _ = GetAuthors();

                ScrollView scrollView = new()
                {
                    VerticalOptions = LayoutOptions.Start
                };

                VerticalStackLayout verticalStackLayout = new()
                {
                    Margin = new Thickness(0, 10, 0, 0)
                };

                // Factory run once per item; the BindableLayout sets each card's BindingContext to
                // its ModelAuthorDaily, which the bindings below and Author_Tapped read.
                DataTemplate template = new(() =>
                {
                    Border border = new()
                    {
                        Margin = new Thickness(10, 2, 10, 2),
                    };

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    // Each card gets its own recognizer, so the sender in Author_Tapped is the
                    // tapped card's Border.
                    tapGestureRecognizer.Tapped += Author_Tapped;
                    border.GestureRecognizers.Add(tapGestureRecognizer);

                    Grid grid = new()
                    {
                        Margin = new Thickness(12, 5, 0, 5),
                        ColumnSpacing = 25,
                        ColumnDefinitions =
                        [
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star }
                        ],

                        RowDefinitions =
                        [
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        ],
                    };

                    Image image = new()
                    {
                        Margin = new Thickness(0, 5, 0, 0),
                        Aspect = Aspect.AspectFill,
                        HeightRequest = 100,
                        WidthRequest = 100,
                        Source = new UriImageSource
                        {
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(1, 0, 0, 0),
                        },
                    };
                    image.SetBinding(Image.SourceProperty, "Image.Url");
                    // The photo spans all four rows of column 0, while name, e-mail, divider and
                    // post title stack in rows 0 to 3 of column 1.
                    Grid.SetRowSpan(image, 4);
                    Grid.SetColumn(image, 0);
                    Grid.SetRow(image, 0);
                    grid.Children.Add(image);

                    Label name = new()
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
                    name.SetBinding(Label.TextProperty, "Name");
                    Grid.SetColumn(name, 1);
                    Grid.SetRow(name, 0);
                    grid.Children.Add(name);

                    Label mail = new()
                    {
                        FontSize = 13,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        FontFamily = Utils.ProgramFontName
                    };
                    mail.SetBinding(Label.TextProperty, "Email");
                    Grid.SetColumn(mail, 1);
                    Grid.SetRow(mail, 1);
                    grid.Children.Add(mail);

                    BoxView boxView = new()
                    {
                        HeightRequest = 1.5,
                        BackgroundColor = Colors.Black,
                        Margin = new Thickness(0, 0, 5, 0),
                    };
                    Grid.SetColumn(boxView, 1);
                    Grid.SetRow(boxView, 2);
                    grid.Children.Add(boxView);

                    Label title = new()
                    {
                        Margin = new Thickness(0, 3, 5, 0),
                        FontSize = 15,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        FontFamily = Utils.ProgramFontName,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        MaxLines = 2
                    };
                    // Nested path, so a card whose LastPost is null shows an empty title instead
                    // of failing.
                    title.SetBinding(Label.TextProperty, "LastPost.Title");
                    Grid.SetColumn(title, 1);
                    Grid.SetRow(title, 3);
                    grid.Children.Add(title);

                    border.Content = grid;

                    return border;
                });

                VerticalStackLayout authorsLayout = new()
                {
                    Margin = new Thickness(0, 10, 0, 0)
                };
                BindableLayout.SetItemTemplate(authorsLayout, template);
                BindableLayout.SetItemsSource(authorsLayout, AuthorList);

                Grid buttonGrid = new()
                {
                    Margin = new Thickness(10, 10, 10, 20),
                    ColumnDefinitions =
                    [
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                    ]
                };

                // The daily button is drawn white with a dark border and the other dark, marking
                // which list this page shows.
                Button dailyAuthors = new Button
                {
                    BackgroundColor = Colors.White,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.Black,
                    FontFamily = Utils.ProgramFontName,
                    CornerRadius = 6,
                    Margin = new Thickness(5, 0, 5, 0),
                    FontSize = 16,
                    Text = "Günün Yazarları",
                    BorderColor = Utils.ColorFontBlack,
                    BorderWidth = 1,
                };
                dailyAuthors.Clicked += btnLeft_Clicked;
                Grid.SetColumn(dailyAuthors, 0);
                buttonGrid.Children.Add(dailyAuthors);

                Button allAuthors = new Button
                {
                    BackgroundColor = Utils.ColorFontBlack,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Colors.White,
                    FontFamily = Utils.ProgramFontName,
                    CornerRadius = 6,
                    Margin = new Thickness(5, 0, 5, 0),
                    FontSize = 16,
                    Text = "Tüm Yazarlar",
                };
                allAuthors.Clicked += btnRight_Clicked;
                Grid.SetColumn(allAuthors, 1);
                buttonGrid.Children.Add(allAuthors);

                verticalStackLayout.Children.Add(buttonGrid);
                verticalStackLayout.Children.Add(authorsLayout);
                scrollView.Content = verticalStackLayout;

                // Pull-to-refresh runs the same fetch as the constructor.
                refreshView.Refreshing += RefreshView_Refresh;
                refreshView.Content = scrollView;

                // The page title is shown upper-cased; PageTitle, PageMain and Full come from
                // PageLayoutMain, and the page shows Full with the refresh view placed inside
                // PageMain.
                PageTitle.Text = Utils.ToUpper(Title);

                PageMain.Children.Add(refreshView);
                Content = Full;
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        #endregion

        async void btnLeft_Clicked(object sender, EventArgs e)
        {
            try
            {
                 // Absolute route with animation turned off; the returned task is discarded, so
                 // only an exception thrown before it is returned reaches this catch.
                 _ = Shell.Current.GoToAsync($"///gununyazarlari", false);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }

        async void btnRight_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ = Shell.Current.GoToAsync($"///yazarlar", false);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
        public async Task GetAuthors()
        {
            // The service call is blocked on with Result inside a pool task, so the waiting
            // happens off the UI thread; a failure surfaces there and is logged in the inner
            // catch.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    var Authors = service.GetAuthorsDaily().Result;

                    // Update changes the bound collection, so it is queued to the main thread
                    // rather than run on the worker.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Update(Authors);
                    });
                }
                catch (Exception ex)
                {
                    Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
                }
            });
        }
        private void RefreshView_Refresh(object sender, EventArgs e)
        {
            try
            {
                _ = GetAuthors();
                // GetAuthors is not awaited, so the spinner is turned off at once; the list
                // changes later, when Update runs.
                refreshView.IsRefreshing = false;
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
        public async Task GetAuthorArticle(ModelAuthorDaily author)
        {
            try
            {
                // The article page gets only the last post's Id and Title plus the author's Id; a
                // null LastPost throws here and is logged.
                PageArticleDetails page = new(new ModelArticle { Id = author.LastPost.Id, Title = author.LastPost.Title }, author.Id);
                await Application.Current.MainPage.Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
        /// <summary>
        /// Three cases: an empty list is filled, a shorter result clears and refills, and an equal
        /// or longer result is merged by Id. Example: shown [A,B,C], new [B,C,D]; 3 is not less
        /// than 3, so B and C are replaced in place, D is appended, A is left in tosearch and
        /// removed, giving [B,C,D].
        /// </summary>
        private async void Update(List<ModelAuthorDaily> Authors)
        {
            try
            {
                // On the first load the list is empty, so every author is appended. The 20 ms
                // pause between items, awaited so the main thread is free to draw, spaces out the
                // collection-change notifications so entries appear one by one.
                if (AuthorList.Count == 0)
                {
                    tosearch = Authors.ToList();
                    foreach (ModelAuthorDaily author in Authors)
                    {
                        AuthorList.Add(author);
                        await Task.Delay(20);
                    }

                }
                else if (Authors.Count < AuthorList.Count)
                {
                    // A shorter result is rebuilt without the delay, in the order of the new
                    // result; an empty result lands here too and leaves no cards.
                    AuthorList.Clear();

                    foreach (ModelAuthorDaily author in Authors)
                    {
                        AuthorList.Add(author);
                    }
                }
                else
                {
                    toadd.Clear();

                    foreach (ModelAuthorDaily author in Authors)
                    {
                        bool found = false;

                        foreach (ModelAuthorDaily search in tosearch)
                        {
                            // Authors are matched by Id only, so a changed author with the same Id
                            // replaces its card rather than being added as a new one.
                            if (author.Id == search.Id)
                            {
                                found = true;
                                // Removing from the list being looped over is allowed only because
                                // the loop breaks right after.
                                _ = tosearch.Remove(search);
                                // The shown author takes the new data, its latest post among them.
                                int shown = AuthorList.IndexOf(search);
                                if (shown >= 0) AuthorList[shown] = author;
                                break;
                            }
                        }

                        if (!found)
                        {
                            toadd.Add(author);
                        }
                    }

                    // New authors are appended after the existing cards, so their order can differ
                    // from the order of the result.
                    foreach (ModelAuthorDaily add in toadd)
                    {
                        AuthorList.Add(add);
                    }

                    foreach (ModelAuthorDaily remove in tosearch)
                    {
                        // Removal goes by the object held in tosearch, which came from the
                        // previous result; matched authors are replaced above, so AuthorList
                        // holds the objects of the previous result.
                        _ = AuthorList.Remove(remove);
                    }
                }

                // Stores this result as the snapshot for the next merge; a null Authors throws
                // before this line and is logged.
                tosearch = Authors.ToList();
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
        private void Author_Tapped(object sender, TappedEventArgs e)
        {
            try
            {
                // The sender is the card's Border, whose BindingContext is the author it shows;
                // any other context is ignored.
                ModelAuthorDaily? model = ((View)sender)?.BindingContext as ModelAuthorDaily;
                if (model != null)
                {
                    _ = GetAuthorArticle(model);
                }
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodInfo.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        }
    }
}
