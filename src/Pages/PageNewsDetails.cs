/*
 * Shows one news story as a scrolling page: headline, a date row with text-size, share and save
 * buttons, the lead image, the summary, the story's HTML in a WebView and, when the server returns
 * any, a list of comments with like, dislike and reply controls plus a form to post a new one. The
 * constructor fetches the comments, then builds the whole layout on the main thread, and finally
 * starts RunHeight to size the WebView to its content. A vote changes the bound comment at once,
 * records the change through the stored-comment service and posts it to the server, and the
 * constructor merges those stored records back in on the next open. The text scale lives in the
 * percent field, which the plus and minus handlers change and SetPercentage applies to the HTML.
 * When the page disappears, OnClose hands the story's favorite flag to whoever subscribed.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using System.Reflection;
namespace Lornezo.Pages;
public class PageNewsDetails : ContentPage
{
    /// <summary>
    /// While this is false the ad row stays hidden and no source is set on its WebView, so topAds
    /// is never read.
    /// </summary>
    private bool IsAddEnabled = false;
    ModelAdvertisement topAds;
    ScrollView scrollView;
    Border borderAdds;
    WebView webViewDetails;
    WebView webViewAdds;
    ServiceFavorite serviceFavorite = new ServiceFavorite();
    ServiceComment serviceComment= new ServiceComment();
    ServiceCommentStored serviceCommentStored = new ServiceCommentStored();
    /// <summary>
    /// Set by WebView_Navigating: the first navigation it sees is let through and turns this on,
    /// and every navigation after that is cancelled.
    /// </summary>
    private bool DisableClick = false;
    List<ModelArticle> readarticles;
    Label labelTitle;
    Label labelSubTitle;
    ModelNews News;
    List<ModelComment> comments;
    List<ModelStoredComment> commentsStored;
    ImageButton imageButtonSave;
    /// <summary>
    /// Carries the current value of News.IsFavorite, which SaveText may have toggled while the page
    /// was open.
    /// </summary>
    public event EventHandler<bool> OnClose;
    /// <summary>
    /// Font scale of the story body in percent, moved in steps of 10 by the plus and minus
    /// handlers. Plus only steps while below 300 and minus only while above 10, so it stays between
    /// 10 and 300. From 100, twenty plus clicks reach 300 and nine minus clicks reach 10.
    /// </summary>
    int percent = 100;
    public PageNewsDetails(ModelNews News)
    {
        // The page is built once its comments have come, fetched off the main thread so it is
        // never held.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
        try
        {
            this.News = News;
            readarticles = serviceFavorite.ReadFavorites();
            // The story's comments, with the votes stored on this device merged in as
            // PageArticleDetails does: a vote from the last 4 minutes is not counted by the
            // server yet, so its change is added here.
            comments = await Task.Run(() => serviceComment.GetComments(News.Id, 0, 20));
            // Read once per page build; each fetched comment is then looked up in this list by its
            // Id.
            commentsStored = serviceCommentStored.ReadFavorites();
            foreach (ModelComment item in comments)
            {
                // Returns the stored record for this comment Id, or null when the user has not
                // voted on it from this device.
                ModelStoredComment itemStored = serviceCommentStored.IsInFavorites(commentsStored, item.Id);
                if (itemStored != null)
                {
                    // The vote flags are copied whatever the record's age, so the buttons show the
                    // user's own vote even after the server count includes it; only the count
                    // correction below depends on age.
                    item.IsDislike = itemStored.isDislike;
                    item.isLike = itemStored.isLike;
                    TimeSpan Difference = DateTime.Now - itemStored.Time;
                    // Whole days and hours must be zero, and whole minutes below 4. A record 3 min
                    // 59 s old gives Minutes 3 and is added, while one 4 min 0 s old gives Minutes
                    // 4 and is not.
                    if (Difference.Days == 0 && Difference.Hours == 0 && Difference.Minutes < 4)
                    {
                        // The stored counts are deltas written by the thumbs handlers. Example:
                        // the server says 5 likes and 2 dislikes, and the user switched from
                        // dislike to like two minutes ago, so the record holds LikeCount 1 and
                        // DislikeCount -1 and the page shows 6 and 1.
                        item.LikeCount += itemStored.LikeCount;
                        item.DislikeCount += itemStored.DislikeCount;
                    }
                }
            }
            Title = Utils.ProgramTitle;
            BackgroundColor = Utils.ColorBackGroundAll;
            scrollView = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Always };
            // Nine rows, indexed 0 to 8 in the order of the row comments. Each child is placed by
            // a Grid.SetRow call with one of these indices, so adding a row means renumbering
            // every later SetRow call.
            Grid grid = new()
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }, //advertisement
                    new RowDefinition { Height = GridLength.Auto }, //title
                    new RowDefinition { Height = new GridLength(40) }, //Date
                    new RowDefinition { Height = new GridLength(260) }, //ImageL
                    new RowDefinition { Height = GridLength.Auto }, //Summary
                    new RowDefinition { Height = GridLength.Star }, //PageArticleContens
                    new RowDefinition { Height = GridLength.Auto }, //text
                    new RowDefinition { Height = GridLength.Auto }, //List
                    new RowDefinition { Height = GridLength.Auto },  //write commit
                 },
                Margin = 0
            };
            // Row 0 holds the ad WebView inside a border drawn in the page background colour.
            borderAdds = new Border { BackgroundColor = Utils.ColorBackGroundAll, Stroke = Utils.ColorBackGroundAll };//frmadds
            borderAdds.IsVisible = IsAddEnabled;
            webViewAdds = new WebView
            {
                HorizontalOptions = LayoutOptions.Fill,//stackadds
                VerticalOptions = LayoutOptions.Fill
            };
            if (IsAddEnabled)
            {
                webViewAdds.Source = new UrlWebViewSource
                {
                    Url = topAds.iframe_url
                };
            }
            borderAdds.Content = webViewAdds;
            Grid.SetRow(borderAdds, 0);
            grid.Children.Add(borderAdds);
            labelTitle = new()
            {
                Margin = new Thickness(5, 8, 5, 5),//Title
                FontSize = 30,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
                MaxLines = 10,
                Text = News.Title,
                FontFamily = Utils.ProgramFontName,
                TextColor = Utils.ColorFontBlack
            };
            Grid.SetRow(labelTitle, 1);
            grid.Children.Add(labelTitle);
            // The date sits in a fixed 40-high row. The four buttons built next share that same
            // row and are all end-aligned, so they are told apart only by their right margins of
            // 150, 100, 50 and 5.
            var date = new Border { Content = new Label { Margin = new Thickness(5, 10, 0, 5), FontSize = 15, HorizontalOptions = LayoutOptions.Start, HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center, MaxLines = 2, Text = News.PublishDate, FontFamily = Utils.ProgramFontName }, Background = Utils.ColorBackGroundPageTitle, Stroke = Utils.ColorBackGroundPageTitle, StrokeThickness = 1 };
            Grid.SetRow(date, 2);
            grid.Children.Add(date);
            Border buttonPlus = new Border { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(0, 00, 150, 0) };
            ImageButton imageButtonPlus = new() { Source = "d_plus2.png", Margin = new Thickness(0, 5, 5, 0) };
            // The parameter bound to "." is not read; the plus handler works on the page's own
            // fields.
            imageButtonPlus.Command = new Microsoft.Maui.Controls.Command<ModelNews>((clickedItem) =>
            {
                ButtonPlus_Clicked();
            });
            imageButtonPlus.SetBinding(ImageButton.CommandParameterProperty, ".");
            buttonPlus.Content = imageButtonPlus;
            Grid.SetRow(buttonPlus, 2);
            grid.Children.Add(buttonPlus);
            Border buttonMinus = new Border { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(0, 00, 100, 0) };
            ImageButton imageButtonMinus = new() { Source = "d_minus2.png", Margin = new Thickness(0, 5, 5, 0) };
            imageButtonMinus.Command = new Microsoft.Maui.Controls.Command<ModelNews>((clickedItem) =>
            {
                ButtonMinus_Clicked();
            });
            imageButtonMinus.SetBinding(ImageButton.CommandParameterProperty, ".");
            buttonMinus.Content = imageButtonMinus;
            Grid.SetRow(buttonMinus, 2);
            grid.Children.Add(buttonMinus);
            Border buttonShare = new Border { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(0, 0, 50, 0) };
            ImageButton imageButtonShare = new() { Source = "d_share.png", Margin = new Thickness(0, 5, 5, 0) };
            // Shares the News passed to the constructor, not the command parameter.
            imageButtonShare.Command = new Microsoft.Maui.Controls.Command<ModelNews>((clickedItem) =>
            {
                ShareText(News);
            });
            imageButtonShare.SetBinding(ImageButton.CommandParameterProperty, ".");
            buttonShare.Content = imageButtonShare;
            Grid.SetRow(buttonShare, 2);
            grid.Children.Add(buttonShare);
            Border buttonSave = new Border { HeightRequest = 32, WidthRequest = 32, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(0, 0, 5, 0) };
            imageButtonSave = new() { Source = "d_favorite.png", Margin = new Thickness(0, 5, 5, 0) };
            // Runs SaveText, which flips the favorite flag and swaps between the same two icons
            // chosen just below for the starting state.
            Microsoft.Maui.Controls.Command add = new(() =>
            {
                SaveText();
            });
            if (News.IsFavorite == true)
            {
                imageButtonSave.Source = "d_favoriteblack.png";
            }
            else
            {
                imageButtonSave.Source = "d_favorite.png";
            }
            imageButtonSave.Command = add;
            imageButtonSave.SetBinding(ImageButton.CommandParameterProperty, ".");
            buttonSave.Content = imageButtonSave;
            Grid.SetRow(buttonSave, 2);
            grid.Children.Add(buttonSave);
            // Fills the fixed 260-high row, so Aspect.Fill stretches the picture to the row's
            // size.
            Image image = new() { Aspect = Aspect.Fill, Source = News.ImageL.Url };
            Grid.SetRow(image, 3);
            grid.Children.Add(image);   //img
            labelSubTitle = new()
            {
                Margin = new Thickness(5, 8, 5, 5),//Title
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Start,
                MaxLines = 15,
                Text = News.Summary,
                FontFamily = Utils.ProgramFontName,
                TextColor = Utils.ColorFontBlack
            };
            Grid.SetRow(labelSubTitle, 4);
            grid.Children.Add(labelSubTitle);
            // Being input-transparent, the WebView does not take touches, so the outer ScrollView
            // does the scrolling. Its height is therefore set from the HTML's scrollHeight by
            // RunHeight and SetPercentage rather than by the WebView scrolling itself.
            webViewDetails = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,//stackadds
                VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
                Margin = new Thickness(0, -1, 0, 0)
            };
            // The story HTML passes through Utils.SetPage, then Utils.RemoveHyperLinks, and the
            // result is loaded as inline HTML.
            webViewDetails.Source = new HtmlWebViewSource { Html = Utils.RemoveHyperLinks(Utils.SetPage(News.Details)) };
            Grid.SetRow(webViewDetails, 5);
            grid.Children.Add(webViewDetails);
            var comment = new Label
            {
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 10),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                Text = "Yorumlar",
                FontFamily = Utils.ProgramFontName
            };
            Grid.SetRow(comment, 6);
            grid.Children.Add(comment);
            // The heading, the list and the new-comment form each use this same check, so all
            // three stay hidden when the comment list is null or empty.
            if (comments != null && comments.Count > 0)
            {
                comment.IsVisible = true;
            }
   
               // Bound to the comments fetched above (GetComments called with 0 and 20), after the
               // stored votes were merged in. The template below builds one frame per comment.
               var list = new CollectionView
            {
                IsVisible = false,
            ItemsSource = comments,
            SelectionMode = SelectionMode.None,
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            ItemTemplate = new DataTemplate(() =>
            {
                var frameMain = new Frame
                {
                    Margin = new Thickness(0, -5, 0, -5),
                    BackgroundColor = Utils.ColorBackGroundAll
                };
                // Each comment has three rows: name and date, the text in a fixed 80-high row,
                // then the vote and reply controls.
                var gridD = new Grid
                {
                    RowDefinitions =
                        {
                        new RowDefinition { Height = GridLength.Auto },//name
                        new RowDefinition { Height = new GridLength(80) },//detail
                        new RowDefinition { Height = GridLength.Star }//like,dislike,reply
                        }
                };
                var horizontalstackLayout1 = new HorizontalStackLayout
                {
                    Spacing = 10
                };
                Grid.SetRow(horizontalstackLayout1, 0);
                var name = new Label
                {
                    FontSize = 18,
                    FontAutoScalingEnabled = true,
                    FontFamily = Utils.ProgramFontName,
                    TextColor = Colors.Red

                };
                name.SetBinding(Label.TextProperty, "Name");
                var date = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center, MaxLines = 2, FontFamily = Utils.ProgramFontName };
                // CreatedAt is shown as text through DateTimeToStringConverter.
                date.SetBinding(Label.TextProperty, "CreatedAt", converter: new DateTimeToStringConverter());
                horizontalstackLayout1.Children.Add(name);
                horizontalstackLayout1.Children.Add(date);
                Grid.SetRow(horizontalstackLayout1, 0);
                gridD.Children.Add(horizontalstackLayout1);
                VerticalStackLayout verticalstackLayout1 = new()
                {
                    Children = {
                    }
                };
                // Two lines at most, so a long comment is cut short. The prompt under it and the
                // text share one tap target that opens the reply page.
                var Summary = new Label { FontSize = 14, FontAutoScalingEnabled = true, MaxLines = 2, FontFamily = Utils.ProgramFontName, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 10, 0, 0)

                };
                Summary.SetBinding(Label.TextProperty, "CommentText");
                Label allComment = new Label { FontSize = 16, FontFamily = Utils.ProgramFontName, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 30, 0, 10), Text = "Yazının devamını okumak için lütfen tıklayınız ..." };

                verticalstackLayout1.Children.Add(Summary);
                verticalstackLayout1.Children.Add(allComment);
                TapGestureRecognizer tapAll = new TapGestureRecognizer();
                tapAll.Tapped += (sender, e) =>
                {
                    // The tapped stack layout inherits the item's ModelComment as its
                    // BindingContext; anything else gives null and the tap does nothing.
                    var clickedItem = ((View)sender)?.BindingContext as ModelComment;

                    if (clickedItem != null)
                    {
                        ButtonSubCommands_Clicked(clickedItem);
                    }
                };
                verticalstackLayout1.GestureRecognizers.Add(tapAll);
                Grid.SetRow(verticalstackLayout1, 1);
                gridD.Children.Add(verticalstackLayout1);

                var horizontalstackLayout2 = new HorizontalStackLayout
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 10, 0, 5)
                };
                var buttonLike = new Border { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(0, 00, 0, 0) };
                var imageButtonLike = new ImageButton
                {
                    Source = "d_thumbsup.png",
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The image is bound to IsLike through BoolToImageLikeConverter, so this binding
                // replaces the starting source set just above.
                imageButtonLike.SetBinding(ImageButton.SourceProperty, new Binding("IsLike", converter: new BoolToImageLikeConverter()));
                // CommandParameter is bound to "." (the row's ModelComment), so the handler gets
                // the comment of the row that was tapped.
                imageButtonLike.Command = new Microsoft.Maui.Controls.Command<ModelComment>((clickedItem) =>
                {
                    ButtonThumbsUp_Clicked(clickedItem);
                });
                imageButtonLike.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonLike.Content = imageButtonLike;
                horizontalstackLayout2.Children.Add(buttonLike);
                var lbLike = new Label { FontSize = 16, TextColor = Colors.Black, FontAutoScalingEnabled = true, Margin = new Thickness(5, 6, 0, 0), FontFamily = Utils.ProgramFontName };
                // N0 formats the count with group separators for the current culture and no
                // decimals, for example 1234 as 1,234 under an English culture.
                lbLike.SetBinding(Label.TextProperty, new Binding("LikeCount", BindingMode.OneWay, stringFormat: "{0:N0}"));
                horizontalstackLayout2.Children.Add(lbLike);
                var buttonDislike = new Border { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(50, 5, 0, 0) };
                var imageButtonDislike = new ImageButton
                {
                    Source = "d_thumbsdown.png",
                    Margin = new Thickness(0, 0, 0, 0)
                };
                imageButtonDislike.SetBinding(ImageButton.SourceProperty, new Binding("IsDislike", converter: new BoolToImageDislikeConverter()));
                imageButtonDislike.Command = new Microsoft.Maui.Controls.Command<ModelComment>((clickedItem) =>
                {
                    ButtonThumbsDown_Clicked(clickedItem);
                });
                imageButtonDislike.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonDislike.Content = imageButtonDislike;
                horizontalstackLayout2.Children.Add(buttonDislike);
                var lbDisLike = new Label { FontSize = 16, TextColor = Colors.Black, FontAutoScalingEnabled = true, Margin = new Thickness(5, 6, 0, 0), FontFamily = Utils.ProgramFontName };
                lbDisLike.SetBinding(Label.TextProperty, new Binding("DislikeCount", BindingMode.OneWay, stringFormat: "{0:N0}"));
                horizontalstackLayout2.Children.Add(lbDisLike);
                var buttonSub = new Border { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, StrokeThickness = 0, Margin = new Thickness(50, 5, 0, 0) };
                var imageButtonSubComment = new ImageButton
                {
                    Source = "d_comment.png",
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The reply button and the tap on the comment text both lead to
                // ButtonSubCommands_Clicked.
                imageButtonSubComment.Command = new Microsoft.Maui.Controls.Command<ModelComment>((clickedItem) =>
                {
                    ButtonSubCommands_Clicked(clickedItem);
                });
                imageButtonSubComment.SetBinding(ImageButton.CommandParameterProperty, ".");
                buttonSub.Content = imageButtonSubComment;
                horizontalstackLayout2.Children.Add(buttonSub);
                var lbReply = new Label { FontSize = 16, TextColor = Colors.Black, FontAutoScalingEnabled = true, Margin = new Thickness(5, 6, 0, 0), FontFamily = Utils.ProgramFontName };
                lbReply.SetBinding(Label.TextProperty, new Binding("SubCommentCount", BindingMode.OneWay, stringFormat: "{0:N0}"));
                horizontalstackLayout2.Children.Add(lbReply);
                Grid.SetRow(horizontalstackLayout2, 2);
                gridD.Children.Add(horizontalstackLayout2);
                frameMain.Content = gridD;
                return frameMain;
            })
        };
            Grid.SetRow(list, 7);
            grid.Children.Add(list);
                if (comments != null && comments.Count > 0)
                {
                    list.IsVisible = true;
                }
            VerticalStackLayout verticalstackLayout = new()
            {
                IsVisible = false,
                Spacing = 10,
                Margin = new Thickness(0, 10, 0, 5),

            };



            Label lblNewComment = new Label
            {
                Margin = new Thickness(0, 20, 0, 0),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                Text = "Yeni Yorum Ekle",
                FontFamily = Utils.ProgramFontName
            };
            verticalstackLayout.Children.Add(lblNewComment);

            // Fixed at 100 high with auto-size off, so long text scrolls inside the editor instead
            // of growing the row.
            Editor commentEditor = new Editor
            {
                Placeholder = "400 karaktere kadar yorumunuzu buraya ekleyebilirsiniz...",
                AutoSize = EditorAutoSizeOption.Disabled, // Otomatik boyutlandırma özelliğini devre dışı bırak
                HeightRequest = 100, // Editorün yüksekliğini sabit bir değer olarak belirleyin
                Margin = new Thickness(10),
                BackgroundColor = Colors.White
            };
            var scrollViewHtml = new ScrollView
            {
                Content = commentEditor
            };
            verticalstackLayout.Children.Add(commentEditor);
            // Caps the text at 400 characters. Pasting 450 characters sets the text back to its
            // first 400; that assignment fires TextChanged again, but the length is now 400, so
            // nothing more happens.
            commentEditor.TextChanged += (sender, args) =>
            {
                if (commentEditor.Text.Length > 400)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        commentEditor.Text = commentEditor.Text.Substring(0, 400);
                    });
                }
            };
            Button btnSendComment = new Button
            {
                BackgroundColor = Utils.ColorFontBlack,
                TextColor = Colors.White,
                FontFamily = Utils.ProgramFontName,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 6,
                Margin = new Thickness(65, 0, 65, 0),
                FontSize = 16,
                Text = "Gönder",
            };
            verticalstackLayout.Children.Add(btnSendComment);
            btnSendComment.Clicked += async (sender, args) =>
            {
                // Every comment goes out under the fixed display name "Mobil kullanıcı", with an
                // empty string for the last argument; only a comment with text is sent.
                if (string.IsNullOrWhiteSpace(commentEditor.Text) || !await serviceComment.PostComment(News.Id, "Mobil kullanıcı", commentEditor.Text, "")) return;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The editor is cleared once the post has succeeded, and the confirmation
                    // alert is shown right after.
                    commentEditor.Text = commentEditor.Text = "";
                });
                Utils.ShowAllert("Yorumlarınız iletilmiştir.", "", "Tamam");
            };
            Grid.SetRow(verticalstackLayout, 8);
            grid.Children.Add(verticalstackLayout);
            if (comments != null && comments.Count > 0)
            {
                verticalstackLayout.IsVisible = true;
            }
            // The grid becomes the page content only here, after the comments have come back, so
            // the page has no content until then.
            scrollView.Content = grid;
            Content = scrollView;
            // Not awaited: the build finishes while RunHeight waits for the HTML to render.
            RunHeight();
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
        });
    }
    /// <summary>
    /// This also runs when the reply page is pushed on top of this one, so OnClose can fire more
    /// than once during a page's life.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        OnClose?.Invoke(this, News.IsFavorite);
    }
    /// <summary>
    /// Flips the flag on the News object passed to the constructor and swaps the icon. Nothing is
    /// stored here; the value leaves the page through OnClose.
    /// </summary>
    public async Task SaveText()
    {
        try
        {
            News.IsFavorite = !News.IsFavorite;
            if (News.IsFavorite == true)
            {
                imageButtonSave.Source = "d_favoriteblack.png";
            }
            else
            {
                imageButtonSave.Source = "d_favorite.png";
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Opens the link in the external browser. A link that is not a valid absolute URI makes new
    /// Uri throw, and the exception is logged.
    /// </summary>
    public async Task GoToAdsLink( string link)
    {
        try
        {
            var uri = new Uri(link);
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.External);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Calls GetAdvertisements each time the page is navigated to, without awaiting it.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            base.OnNavigatedTo(args);
            GetAdvertisements();
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Cancels every navigation after the first one, keeping the content that loaded first.
    /// </summary>
    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        try
        {
            if (DisableClick == true)
            {
                Task.Delay(200);
                e.Cancel = true;
            }
            DisableClick = true;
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
            MainThread.BeginInvokeOnMainThread(new Action(() => {
                webViewDetails.HeightRequest = 400;
            }));
            await Task.Delay(2000);
            var referenceHeight = await webViewDetails.EvaluateJavaScriptAsync("document.body.scrollHeight.toString();").ConfigureAwait(false);
            if (Convert.ToDouble(referenceHeight) > 400)
            {
                MainThread.BeginInvokeOnMainThread(new Action(() => {
                    webViewDetails.HeightRequest = Convert.ToDouble(referenceHeight) + 30;
                }));
            }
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
    /// Sends the story link to the platform share sheet, with the fixed title as the sheet's title.
    /// </summary>
    public async Task ShareText(ModelNews News)
    {
        try
        {
            await Share.Default.RequestAsync(new ShareTextRequest
            {
                Uri = News.Link,
                Title = "Haber Paylaş"
            });
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    public async Task GetAdvertisements()
    {
    }



    /// <summary>
    /// Pushes a PageCommentSubs for this comment onto the navigation stack of
    /// Application.Current.MainPage.
    /// </summary>
    private async void ButtonSubCommands_Clicked(ModelComment Comment)
    {
        try
        {
            PageCommentSubs pageCommentSubs = new(Comment);
            await Application.Current.MainPage.Navigation.PushAsync(pageCommentSubs);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);

        }
    }
    /// <summary>
    /// Three cases. If already liked, the like is undone, the stored record removed and a like-down
    /// posted, so a reopen adds nothing. If not voted, the like is added and stored as LikeCount 1,
    /// DislikeCount 0. If disliked, the dislike is undone first (dislike-down posted), then the
    /// like is added and stored as 1 and -1. Example: 5 likes and 2 dislikes while disliked become
    /// 6 and 1. The stored deltas are what the constructor adds back within 4 minutes.
    /// </summary>
    private async void ButtonThumbsUp_Clicked(ModelComment Comment)
    {
        try
        {
            int likeChange = 0;
            int dislikeChange = 0;
            if (Comment.IsLike == true)
            {
                Comment.IsLike = false;
                Comment.LikeCount -= 1;
                // Dropping the stored record means a later reopen neither shows this vote nor adds
                // its delta.
                serviceCommentStored.RemoveFavorites(Comment.Id);
                serviceComment.PostVoteLikeDown(Comment.Id);
            }
            else
            {
                if (Comment.IsDislike == true)
                {
                    Comment.IsDislike = false;
                    Comment.DislikeCount -= 1;
                    serviceCommentStored.RemoveFavorites(Comment.Id);
                    serviceComment.PostVoteDislikeDown(Comment.Id);
                    dislikeChange -= 1;
                }
                Comment.IsLike = true;
                Comment.LikeCount += 1;
                likeChange += 1;
                serviceCommentStored.AddFavorites(new ModelStoredComment
                {
                    CommentId = Comment.Id,
                    isLike = true,
                    isDislike = false,
                    LikeCount = likeChange,
                    DislikeCount = dislikeChange,
                    Time = DateTime.Now
                });
                serviceComment.PostVoteLikeUp(Comment.Id);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Mirror of the thumbs-up handler with the roles swapped: undo a dislike, add one, or switch
    /// from a like. Switching from a like stores LikeCount -1 and DislikeCount 1, and posts
    /// like-down before dislike-up.
    /// </summary>
    private async void ButtonThumbsDown_Clicked(ModelComment Comment)
    {
        try
        {
            int likeChange = 0;
            int dislikeChange = 0;
            if (Comment.IsDislike == true)
            {
                Comment.IsDislike = false;
                Comment.DislikeCount -= 1;
                serviceCommentStored.RemoveFavorites(Comment.Id);
                serviceComment.PostVoteDislikeDown(Comment.Id);
            }
            else
            {
                if (Comment.IsLike == true)
                {
                    Comment.IsLike = false;
                    Comment.LikeCount -= 1;
                    serviceCommentStored.RemoveFavorites(Comment.Id);
                    serviceComment.PostVoteLikeDown(Comment.Id);
                    likeChange -= 1;
                }
                Comment.IsDislike = true;
                Comment.DislikeCount += 1;
                dislikeChange += 1;
                serviceCommentStored.AddFavorites(new ModelStoredComment
                {
                    CommentId = Comment.Id,
                    isLike = false,
                    isDislike = true,
                    LikeCount = likeChange,
                    DislikeCount = dislikeChange,
                    Time = DateTime.Now
                });
                serviceComment.PostVoteDislikeUp(Comment.Id);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Each accepted step raises percent by 10 and both labels by 2 points. At 300% after twenty
    /// steps, the 30-point headline is 70 and the 20-point summary is 60.
    /// </summary>
    private async void ButtonPlus_Clicked()
    {
        try
        {
            if (percent < 300)
            {
                percent = percent + 10;
                // The headline and summary are native labels outside the WebView, so their sizes
                // are changed here in 2-point steps, in step with the article.
                labelTitle.FontSize += 2;
                labelSubTitle.FontSize += 2;
            }
            // Runs even when the limit stopped the step, which applies the same percent again and
            // measures the height again.
            SetPercentage(webViewDetails, percent);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// Each accepted step lowers percent by 10 and both labels by 2 points. After nine steps, at
    /// 10%, the headline is 12 and the summary 2.
    /// </summary>
    private async void ButtonMinus_Clicked()
    {
        try
        {
            if (percent > 10)
            {
                percent = percent - 10;
                labelTitle.FontSize -= 2;
                labelSubTitle.FontSize -= 2;
            }
            SetPercentage(webViewDetails, percent);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }
    /// <summary>
    /// For each of the ten tag names, counts the matching elements with one script call, then sets
    /// each element's inline font-size to the percent with one call per element. A CSS percentage
    /// is taken from the parent's size, so nested tags compound: at 120%, a p inside a div inside
    /// body ends up near 1.2 × 1.2 × 1.2, about 1.73 times the base.
    /// </summary>
    private async void SetPercentage(WebView webViewDetails, int percent)
    {
        string[] tagsToScale = { "body", "p", "span", "h1", "h2", "h3", "h4", "h5", "h6", "div" };
        foreach (var tag in tagsToScale)
        {
            // A count that does not parse as an integer skips that tag.
            if (int.TryParse(await webViewDetails.EvaluateJavaScriptAsync($"document.getElementsByTagName('{tag}').length;"), out var count))
            {
                for (int i = 0; i < count; i++)
                {
                    await webViewDetails.EvaluateJavaScriptAsync($"document.getElementsByTagName('{tag}')[{i}].style.fontSize = '{percent}%';");
                }
            }
        }
       // Measures again after rescaling and always sets scrollHeight plus 20, with no 400 floor as
       // in RunHeight, so the view also shrinks when the text gets smaller; 900 becomes 920. The
       // continuation may run off the main thread, so the height is set through
       // BeginInvokeOnMainThread.
       var  referenceHeight = await webViewDetails.EvaluateJavaScriptAsync("document.body.scrollHeight.toString();").ConfigureAwait(false);
                MainThread.BeginInvokeOnMainThread(new Action(() => {
                    webViewDetails.HeightRequest =Convert.ToDouble(referenceHeight)+20;
                }));
    }
}
