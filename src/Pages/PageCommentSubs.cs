/*
 * Builds a page showing one comment, its replies with like and dislike buttons, and a form for
 * posting a new reply. The constructor first merges the votes stored on the device into each
 * reply, then builds the header, the reply list and the form in code. The two vote handlers change
 * the tapped reply's flags and counts, update the stored vote record through the same
 * `serviceCommentStored` instance, and call the matching vote endpoint on `serviceComment`.
 * Exceptions in the constructor and in the handlers are logged rather than rethrown, so the page
 * stays open after a failure.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using System.Reflection;

namespace Lornezo.Pages
{
    /// <summary>
    /// All layout is created in the constructor; the other two methods run only when a reply's like
    /// or dislike button sends its command with the reply as the parameter.
    /// </summary>
    public class PageCommentSubs : ContentPage
    {
        /// <summary>
        /// Wraps the whole main grid, so the header, the reply list and the new-reply form scroll
        /// as one unit.
        /// </summary>
        ScrollView scrollView;
        /// <summary>
        /// Shared by the send button and both vote handlers for all server calls on this page.
        /// </summary>
        ServiceComment serviceComment = new ServiceComment();
        /// <summary>
        /// Used in the constructor to read the stored votes and in the vote handlers to remove and
        /// add vote records.
        /// </summary>
        ServiceCommentStored serviceCommentStored = new ServiceCommentStored();
        /// <summary>
        /// A snapshot read once while the page is built; the vote handlers write through the
        /// service and do not update this list.
        /// </summary>
        List<ModelStoredComment> commentsStored;
        public PageCommentSubs(ModelComment Comment)
        {
            try
            {
                Title = Utils.ProgramTitle;
                BackgroundColor = Utils.ColorBackGroundAll;
                // With no replies the merge is skipped and the page is still built, just with an
                // empty list.
                if (Comment.SubComments.Count > 0)
                {

                    // When nothing is stored, the whole loop below is skipped.
                    commentsStored = serviceCommentStored.ReadFavorites();
                    if (commentsStored.Count > 0)
                    {
                        foreach (var Item in Comment.SubComments)
                        {
                            // Each page build starts the displayed counts from the reply's own
                            // Like and Dislike values, so stored deltas are added to those and not
                            // to a previous total.
                            Item.LikeCount = Item.Like;
                            Item.DislikeCount = Item.Dislike;
                            // A reply with no stored record keeps the values set just above.
                            var itemStored = serviceCommentStored.IsInFavorites(commentsStored, Item.Id);
                            if (itemStored != null)
                            {
                                // Restores the pressed state of the buttons from the stored vote,
                                // whatever its age.
                                Item.IsDislike = itemStored.isDislike;
                                Item.isLike = itemStored.isLike;
                                // Example: a vote stored 2 minutes 30 seconds ago gives Days 0,
                                // Hours 0, Minutes 2, so the deltas are added; one stored 1 hour 2
                                // minutes ago has Hours 1 and is not.
                                var Difference = DateTime.Now - itemStored.Time;
                                if (Difference.Days == 0 && Difference.Hours == 0 && Difference.Minutes < 4)
                                {
                                    // The stored counts are the signed deltas from the tap (+1, 0
                                    // or -1), so a like that replaced a dislike adds 1 here and
                                    // subtracts 1 from the dislike count.
                                    Item.LikeCount = Item.LikeCount + itemStored.LikeCount;
                                    Item.DislikeCount = Item.DislikeCount + itemStored.DislikeCount;
                                }
                            }
                        }
                    }
                }
                scrollView = new ScrollView
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always
                };
                // Row 0 holds the parent comment, row 1 (Star) the reply list and row 2 the form.
                var gridMain = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                {
                     new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                      new RowDefinition { Height = GridLength.Auto },
                      new RowDefinition { Height = GridLength.Auto }
                },
                    Margin = 0,
                };
                // Shows the parent comment's name and text above the replies; its text is cut to
                // two lines like each reply's text.
                var stackMain = new VerticalStackLayout
                {
                    Spacing = 10,
                    Children =
                    {
                        new Label {
                            Margin=new Thickness(0,10,0,10),
                            Text="Alt Yorumlar",
                            FontSize=18,
                            FontAttributes=FontAttributes.Bold,
                            HorizontalOptions=LayoutOptions.Center,
                            HorizontalTextAlignment=TextAlignment.Center,
                            FontFamily=Utils.ProgramFontName},

                        new Frame
                        {

                            Margin=new Thickness(0,-5,0,-5),
                            BackgroundColor=Colors.WhiteSmoke,
                            Content = new VerticalStackLayout
                            {
                                Children =
                                {
                                    new HorizontalStackLayout
                                    {
                                        Spacing=10,
                                        Children =
                                        {
                                            new Label
                                            {
                                                FontSize = 18,
                                                FontAutoScalingEnabled=true,
                                                FontFamily= Utils.ProgramFontName,
                                                TextColor = Colors.Red,
                                                Text = Comment.Name,
                                            },
                                        },
                                    },
                                    new Label
                                    {
                                        HorizontalOptions=LayoutOptions.FillAndExpand,
                                        FontFamily= Utils.ProgramFontName,
                                        FontSize = 14,
                                        FontAutoScalingEnabled=true,
                                        MaxLines=2,
                                        Margin=new Thickness(0,10,0,0),
                                        Text = Comment.CommentText,
                                    },
                                }
                            },
                        }
                    }
                };
                // Places the parent comment in the grid's first row, above the list.
                Grid.SetRow(stackMain, 0);
                gridMain.Children.Add(stackMain);
                // Lists the same SubComments objects that were merged above, so the vote handlers
                // change the objects the rows are bound to.
                var collectionView = new CollectionView
                {
                    ItemsSource = Comment.SubComments,

                    ItemTemplate = new DataTemplate(() =>
                    {
                        // The template builds a new set of controls for each row it creates, so no
                        // control is shared between replies.
                        var labelName = new Label
                        {
                            FontSize = 18,
                            FontAutoScalingEnabled = true,
                            FontFamily = Utils.ProgramFontName,
                            TextColor = Colors.Red,
                        };
                        labelName.SetBinding(Label.TextProperty, "Name");
                        var labelDate = new Label
                        {
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 14,
                            FontFamily = Utils.ProgramFontName,
                            MaxLines = 2,
                        };
                        // The reply's creation time passes through `DateTimeToStringConverter`
                        // before it is shown beside the name.
                        labelDate.SetBinding(Label.TextProperty, "CreatedAt", converter: new DateTimeToStringConverter());
                        var stackHeader = new HorizontalStackLayout
                        {
                            Spacing = 10,
                            Children =
                            {
                                labelName,
                                labelDate
                            }
                        };
                        Grid.SetRow(stackHeader, 0);

                        var labelText = new Label
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            FontFamily = Utils.ProgramFontName,
                            FontSize = 14,
                            FontAutoScalingEnabled = true,
                            MaxLines = 2,
                            Margin = new Thickness(0, 10, 0, 0),
                        };
                        labelText.SetBinding(Label.TextProperty, "CommentText");
                        Grid.SetRow(labelText, 1);

                        // The fixed image is replaced by the IsLike binding below; the command
                        // hands the bound reply to the like handler.
                        var buttonThumbsUp = new ImageButton
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            Source = "d_thumbsup.png",
                            Command = new Command<ModelSubComment>((clickedItem) => ButtonThumbsUp_Clicked(clickedItem)),
                        };
                        buttonThumbsUp.SetBinding(ImageButton.SourceProperty, new Binding("IsLike", converter: new BoolToImageLikeConverter()));
                        // Binding to "." passes the row's own reply object as the command
                        // parameter, which is the ModelSubComment the handler receives.
                        buttonThumbsUp.SetBinding(ImageButton.CommandParameterProperty, ".");
                        var labelLikeCount = new Label
                        {
                            FontSize = 16,
                            TextColor = Colors.Black,
                            FontFamily = Utils.ProgramFontName,
                            FontAutoScalingEnabled = true,
                            Margin = new Thickness(5, 6, 0, 0),
                        };
                        // N0 formats the count with group separators and no decimals, e.g. 1234
                        // becomes "1,234" under an English culture.
                        labelLikeCount.SetBinding(Label.TextProperty, new Binding("LikeCount", BindingMode.OneWay, stringFormat: "{0:N0}"));

                        var buttonThumbsDown = new ImageButton
                        {
                            Margin = new Thickness(0, 0, 0, 0),
                            Source = "d_thumbsdown.png",
                            Command = new Command<ModelSubComment>((clickedItem) => ButtonThumbsDown_Clicked(clickedItem)),
                        };
                        buttonThumbsDown.SetBinding(ImageButton.SourceProperty, new Binding("IsDislike", converter: new BoolToImageDislikeConverter()));
                        buttonThumbsDown.SetBinding(ImageButton.CommandParameterProperty, ".");
                        var labelDislikeCount = new Label
                        {
                            FontSize = 16,
                            FontAutoScalingEnabled = true,
                            TextColor = Colors.Black,
                            FontFamily = Utils.ProgramFontName,
                            Margin = new Thickness(5, 6, 0, 0),
                        };
                        labelDislikeCount.SetBinding(Label.TextProperty, new Binding("DislikeCount", BindingMode.OneWay, stringFormat: "{0:N0}"));

                        var stackVotes = new HorizontalStackLayout
                        {
                            Spacing = 10,
                            Margin = new Thickness(0, 10, 0, 5),
                            Children =
                            {
                                new Border
                                {
                                     // Each button sits in a 24 by 24 border with no stroke, which
                                     // sets its tap area; the dislike border's left margin of 50
                                     // spaces the two vote groups apart.
                                     HeightRequest =24,
                                            WidthRequest =24,
                                     HorizontalOptions = LayoutOptions.End,
                                            VerticalOptions = LayoutOptions.Start,
                                            StrokeThickness=0,
                                              Margin = new Thickness(0, 0, 0, 0),
                                    Content=buttonThumbsUp
                                },
                                labelLikeCount,

                                new Border
                                {
                                     HeightRequest =24,
                                            WidthRequest =24,
                                    HorizontalOptions = LayoutOptions.End,
                                            VerticalOptions = LayoutOptions.Start,
                                            StrokeThickness=0,
                                             Margin = new Thickness(50, 5, 0, 0),
                                    Content=buttonThumbsDown
                                },
                                labelDislikeCount,
                            }
                        };
                        Grid.SetRow(stackVotes, 2);

                        // In the row grid the text row has a fixed height of 50, so two lines of
                        // text take the same space in every row.
                        return new Frame
                        {

                            Margin = new Thickness(0, -5, 0, -5),
                            BackgroundColor = Utils.ColorBackGroundAll,
                            Content = new Grid
                            {
                                RowDefinitions = new RowDefinitionCollection
                                {
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = new GridLength(50)},
                                    new RowDefinition{Height=GridLength.Star },
                                },
                                Children =
                                {
                                    stackHeader,
                                    labelText,
                                    stackVotes
                                }
                            },
                        };
                    }),
                    SelectionMode = SelectionMode.None,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                };
                // The list takes the Star row between the parent comment and the form.
                Grid.SetRow(collectionView, 1);
                gridMain.Children.Add(collectionView);
                var stackAdded = new VerticalStackLayout
                {
                    Spacing = 10,
                    Margin = new Thickness(0, 10, 0, 5),

                    Children =
                    {
                        new Label {
                            Margin=new Thickness(0,20,0,0),
                            Text="Yeni Yorum Ekle",
                            FontSize=18,
                            FontAttributes=FontAttributes.Bold,
                            HorizontalOptions=LayoutOptions.Center,
                            HorizontalTextAlignment=TextAlignment.Center,
                            FontFamily=Utils.ProgramFontName
                        },
                    }
                };

                // The editor has a fixed height of 100 with auto-size off, so long text scrolls
                // inside it instead of growing the page.
                var commentEditor = new Editor
                {
                    Placeholder = "400 karaktere kadar yorumunuzu buraya ekleyebilirsiniz...",
                    AutoSize = EditorAutoSizeOption.Disabled,

                    HeightRequest = 100,
                    Margin = new Thickness(10),
                    BackgroundColor = Colors.White,
                };
                stackAdded.Children.Add(commentEditor);
                // Caps input at 400 characters: pasting 450 characters keeps the first 400.
                commentEditor.TextChanged += (sender, args) =>
                {
                    if (commentEditor.Text.Length > 400)
                    {
                        // The cut is posted to the main thread; setting Text raises TextChanged
                        // again, but the length is then 400 and no further cut is made.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            commentEditor.Text = commentEditor.Text.Substring(0, 400);
                        });
                    }
                };
                var sendButton = new Button
                {
                    Text = "Gönder",
                    BackgroundColor = Utils.ColorFontBlack,
                    TextColor = Colors.White,
                    FontFamily = Utils.ProgramFontName,
                    CornerRadius = 6,
                    Margin = new Thickness(65, 0, 65, 0),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                stackAdded.Children.Add(sendButton);
                // Only a reply with text is sent; the editor is cleared and the confirmation shown
                // once the post has succeeded.
                sendButton.Clicked += async (sender, args) =>
                {
                        // The reply is posted under Comment.PostId with the parent's Id as the
                        // last argument; a blank editor or a false result returns early and leaves
                        // the text in place.
                        if (string.IsNullOrWhiteSpace(commentEditor.Text) || !await serviceComment.PostComment(Comment.PostId, "xx", commentEditor.Text, Comment.Id)) return;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            commentEditor.Text = commentEditor.Text = "";
                        });
                        // The alert is shown after the clear has only been queued on the main
                        // thread.
                        Utils.ShowAllert("Yorumlarınız iletilmiştir.", "", "Tamam");
                };
                Grid.SetRow(stackAdded, 2);
                gridMain.Children.Add(stackAdded);
                scrollView.Content = gridMain;
                Content = scrollView;
            }
            catch (Exception ep)
            {
                // Logs with the declaring type's name; an exception here leaves the page without
                // the content that had not been built yet.
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep);
            }
        }
        /// <summary>
        /// Toggles a like on a reply: a second tap removes it, and a tap while disliked swaps the
        /// dislike for a like, changing both counts.
        /// </summary>
        async void ButtonThumbsUp_Clicked(ModelSubComment Comment)
        {
            try
            {
                int likeChange = 0;
                int dislikeChange = 0;
                // Already liked: the like is undone and the stored record is removed without
                // adding a new one.
                if (Comment.IsLike)
                {
                    Comment.IsLike = false;
                    Comment.LikeCount--;
                    serviceCommentStored.RemoveFavorites(Comment.Id);
                    serviceComment.PostVoteLikeDown(Comment.Id);
                }
                else
                {
                    // Switching from a dislike first undoes it both locally and on the server, and
                    // records -1 in dislikeChange so the stored delta covers both changes.
                    if (Comment.IsDislike)
                    {
                        Comment.IsDislike = false;
                        Comment.DislikeCount--;
                        serviceCommentStored.RemoveFavorites(Comment.Id);
                        serviceComment.PostVoteDislikeDown(Comment.Id);
                        dislikeChange--;
                    }
                    Comment.IsLike = true;
                    Comment.LikeCount++;
                    // likeChange and dislikeChange start at 0 on each tap, so the stored delta never
                    // exceeds one vote each way.
                    likeChange++;
                    // Example: disliked with LikeCount 10 and DislikeCount 5, a tap gives 11 and 4
                    // and stores LikeCount 1 and DislikeCount -1, which the constructor adds back
                    // if the page is built again within four minutes.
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
            catch (Exception ep)
            {
                // Errors from any step are logged and the tap is dropped; changes made before the
                // failure stay on the reply.
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep);
            }
        }
        /// <summary>
        /// Mirrors the like handler with the roles swapped: a second tap removes the dislike, and a
        /// tap while liked swaps the like for a dislike.
        /// </summary>
        async void ButtonThumbsDown_Clicked(ModelSubComment Comment)
        {
            try
            {
                int likeChange = 0;
                int dislikeChange = 0;
                if (Comment.IsDislike)
                {
                    Comment.IsDislike = false;
                    Comment.DislikeCount--;
                    serviceCommentStored.RemoveFavorites(Comment.Id);
                    serviceComment.PostVoteDislikeDown(Comment.Id);
                }
                else
                {
                    // Switching from a like removes it locally and on the server and records -1 in
                    // likeChange before the dislike is added.
                    if (Comment.IsLike)
                    {
                        Comment.IsLike = false;
                        Comment.LikeCount--;
                        serviceCommentStored.RemoveFavorites(Comment.Id);
                        serviceComment.PostVoteLikeDown(Comment.Id);
                        likeChange--;
                    }
                    Comment.IsDislike = true;
                    Comment.DislikeCount++;
                    dislikeChange++;
                    // Example: liked with LikeCount 10 and DislikeCount 5, a tap gives 9 and 6 and
                    // stores LikeCount -1 and DislikeCount 1 with the current time.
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
            catch (Exception ep)
            {
                // As in the like handler, the exception is logged and any changes already made to
                // the reply are kept.
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ep);
            }
        }
    }
}
