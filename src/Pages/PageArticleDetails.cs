using System.Reflection;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Input;
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;

#pragma warning disable CA1416

namespace Lornezo.Pages;

public partial class PageArticleDetails : ContentPage
{
    WebView webView;
    Label labelTitle;

    ModelNews News;

    List<ModelComment> comments;
    List<ModelStoredComment> commentsStored;
    int percent = 100;
    string AuthorId = "";

    ServiceNews service = new ServiceNews();
    ServiceComment serviceComment = new ServiceComment();
    ServiceCommentStored serviceCommentStored = new ServiceCommentStored();

    public PageArticleDetails(ModelArticle Article, string AuthorId)
    {
        // The page is built once its comments and details have come, fetched off the main
        // thread so it is never held.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
        try
        {
            bool isCommentAllowed = true;

            if (isCommentAllowed)
            {
                comments = await Task.Run(() => serviceComment.GetComments(Article.Id, 0, 20));
                commentsStored = serviceCommentStored.ReadFavorites();

                if (commentsStored.Count > 0 && comments.Count > 0)
                {
                    foreach (ModelComment item in comments)
                    {
                        ModelStoredComment itemStored = serviceCommentStored.IsInFavorites(commentsStored, item.Id);

                        if (itemStored != null)
                        {
                            item.IsDislike = itemStored.isDislike;
                            item.isLike = itemStored.isLike;
                            TimeSpan Difference = DateTime.Now - itemStored.Time;

                            if (Difference.Days == 0 && Difference.Hours == 0 && Difference.Minutes < 4)
                            {
                                item.LikeCount += itemStored.LikeCount;
                                item.DislikeCount += itemStored.DislikeCount;
                            }
                        }
                    }
                }
            }

            this.AuthorId = AuthorId;
            ModelNews News = await Task.Run(() => service.GetArticleDetailsById(Article.Id));
            this.News = News;

            Title = Utils.ProgramTitle;
            BackgroundColor = Utils.ColorBackGroundPageTitle;

            ScrollView scrollView = new()
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,

                Content = new Grid
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    RowSpacing = 10,
                    RowDefinitions =
                    {
                        new RowDefinition{Height=GridLength.Auto},
                        new RowDefinition{Height=GridLength.Star},
                        new RowDefinition{ Height=GridLength.Auto},
                        new RowDefinition{ Height=GridLength.Star },
                        new RowDefinition{ Height=GridLength.Auto },
                        new RowDefinition{ Height=GridLength.Auto },
                        new RowDefinition{ Height=GridLength.Auto },
                        new RowDefinition{ Height=GridLength.Auto },
                        new RowDefinition{ Height=GridLength.Auto }
                    },
                    Children =
                    {
                        new BoxView{Margin=new Thickness(0,10,0,0),HeightRequest = 60, BackgroundColor = Colors.Black}.Row(0),

                        new Image
                        {
                            Margin=new Thickness(10,5,0,0),
                            Aspect = Aspect.Fill,
                            HeightRequest=120,
                            WidthRequest=120,
                            Source =News.Author?.Image?.Url,
                            HorizontalOptions = LayoutOptions.Start,
                        }.Row(0),

                        new Label
                        {
                            Margin=new Thickness(150, 50, 0, 0),
                            FontSize=20,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            FontFamily = Utils.ProgramFontName,
                            Text = News.Author?.Name,
                            TextColor = Colors.White
                        }.Row(0),

                        new Label
                        {
                            Margin=new Thickness(150, 75, 0, 0),
                            FontSize=14,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            FontFamily = Utils.ProgramFontName,
                            Text = News.Author?.Email,
                            TextColor = Colors.White
                        }.Row(0),

                      (labelTitle =   new Label
                        {
                            Margin=new Thickness(5, 10, 5, 0),
                            FontSize=18,
                            MaxLines=2,
                            LineBreakMode = LineBreakMode.WordWrap,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions= LayoutOptions.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment= TextAlignment.Center,
                            FontFamily = Utils.ProgramFontName,
                            Text = Utils.ToUpper( Article.Title)
                        }).Row(1),

                        new Label
                        {
                            Margin=new Thickness(0, -5, 0, 0),
                            FontSize=14,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            FontFamily = Utils.ProgramFontName,
                        }.Row(2).Assign(out Label ArticleTitle).Invoke(ArticleTitle=> ArticleTitle.Text =$"{Article.PublishDate}"),


                        new Border
                        {
                            HeightRequest=32,
                            WidthRequest=32 ,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions =LayoutOptions.Start,
                            StrokeThickness=0,
                            Margin = new Thickness(0,0,100,0),

                            Content = new ImageButton
                            {
                                Source="d_plus2.png",
                                Margin=new Thickness(0,5,5,0),
                                Command =new Command<ModelNews>((clickedItem) =>
                                {
                                    ButtonPlus_Clicked();
                                })
                            }.Bind(ImageButton.CommandParameterProperty, ".")
                         }.Row(2),


                        new Border
                        {
                            HeightRequest=32,
                            WidthRequest=32 ,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions =LayoutOptions.Start,
                            StrokeThickness=0,
                            Margin = new Thickness(0,0,50,0),

                            Content = new ImageButton
                            {
                                Source="d_minus2.png",
                                Margin=new Thickness(0,5,5,0),
                                Command =new Command<ModelNews>((clickedItem) =>
                                {
                                    ButtonMinus_Clicked();
                                })
                            }.Bind(ImageButton.CommandParameterProperty, ".")
                         }.Row(2),


                        new Border
                        {
                            HeightRequest=32,
                            WidthRequest=32 ,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions =LayoutOptions.Start,
                            StrokeThickness=0,
                            Margin = new Thickness(0,0,5,0),
                            Content = new ImageButton
                            {
                                Source="d_share.png",
                                Margin=new Thickness(0,5,5,0),
                                Command =new Command<ModelNews>((clickedItem) =>
                                {
                                    ShareText(News);
                                })
                            }.Bind(ImageButton.CommandParameterProperty, ".")
                         }.Row(2),



                        (webView = new WebView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            InputTransparent =true,
                            Margin= new Thickness(0,-5,0,0),
                            Source =new HtmlWebViewSource
                            {
                                Html= Utils.SetJustify(News.Details)
                            },

                            BackgroundColor = Utils.ColorBackGroundAll,
                        }).Row(3),



                        new Button
                        {
                            FontAttributes = FontAttributes.Bold,
                            BackgroundColor = Utils.ColorFontBlack,
                            TextColor = Colors.White,
                            FontFamily =  Utils.ProgramFontName,
                            CornerRadius = 6,
                            Margin=new Thickness(15,0,15,0),
                            FontSize = 16,
                            Text="Yazarın Tüm Yazıları"
                        }.Row(4).Invoke(btnLeft=>btnLeft.Clicked+= btnLeft_Clicked),



                        new Border
                        {
                            HeightRequest=5,

                            BackgroundColor = Utils.ColorFontBlack,
                            Margin = new Thickness(0,20,0,0),

                        }.Row(5),

                        //Yorum Başla

                        new Label
                        {
                            Margin=new Thickness(0, 10, 0,10),
                            FontSize=18,
                            FontAttributes = FontAttributes.Bold,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            Text="Yorumlar",
                            FontFamily= Utils.ProgramFontName
                        }.Row(6).Assign(out Label lblComment).Invoke(lblComment=>{ lblComment.IsVisible = isCommentAllowed; }),

                        new CollectionView
                        {
                            ItemsSource=comments,
                            SelectionMode= SelectionMode.None,
                            VerticalScrollBarVisibility= ScrollBarVisibility.Always,

                            ItemTemplate  = new DataTemplate(()=>{

                                var frame =  new Frame
                                {
                                    Margin = new Thickness(0,-5,0,-5),
                                    BackgroundColor = Utils.ColorBackGroundAll,

                                    Content = new Grid
                                    {
                                        RowDefinitions =
                                        {
                                            new RowDefinition{Height = GridLength.Auto},
                                            new RowDefinition{Height = new GridLength(80)},
                                            new RowDefinition{Height = GridLength.Star}
                                        },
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
                                                        FontAutoScalingEnabled = true,
                                                        FontFamily = Utils.ProgramFontName,
                                                        TextColor = Colors.Red,
                                                    }.Bind(Label.TextProperty,nameof(ModelComment.Name)),

                                                    new Label
                                                    {
                                                        FontSize = 14,
                                                        VerticalOptions =LayoutOptions.Center,
                                                        MaxLines =2,
                                                        FontFamily = Utils.ProgramFontName,
                                                    }.Bind(Label.TextProperty,nameof(ModelComment.CreatedAt),
                                                        converter:new DateTimeToStringConverter()
                                                    ),


                                                }
                                            }.Row(0),

                                            new VerticalStackLayout
                                            {
                                            Children =
                                            {

                                                new Label
                                                {
                                                    FontSize = 14,
                                                    FontAutoScalingEnabled = true,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    FontFamily = Utils.ProgramFontName,
                                                    MaxLines =2,
                                                    Margin = new Thickness(0,10,0,0),
                                                }.Bind(Label.TextProperty,nameof(ModelComment.CommentText)),



                                                new Label
                                                {
                                                    FontSize = 16,
                                                    HorizontalOptions = LayoutOptions.Center,
                                                    FontFamily = Utils.ProgramFontName,
                                                    Margin = new Thickness(0,30,0,10),

                                                    Text = "Yazının devamını okumak için lütfen tıklayınız ..."
                                                },

                                            },
                                            GestureRecognizers =
                                            {
                                                new TapGestureRecognizer().Invoke(tapGesture => tapGesture.Tapped += Frame_Tapped)
                                            }
                                            }.Row(1),


                                            new HorizontalStackLayout
                                            {
                                                    Spacing = 10,
                                                    Margin = new Thickness (0,10,0,5),
                                                    Children =
                                                    {
                                                        new Border
                                                        {
                                                            HeightRequest=24,
                                                            WidthRequest=24 ,
                                                            HorizontalOptions = LayoutOptions.End,
                                                            VerticalOptions =LayoutOptions.Start,
                                                            StrokeThickness=0,
                                                            Margin = new Thickness(0,0,0,0),

                                                            Content = new ImageButton
                                                            {
                                                                Source="d_thumbsup.png",
                                                                Margin=new Thickness(0,0,0,0),
                                                                Command =new Command<ModelComment>((clickedItem) =>
                                                                {
                                                                    ButtonThumbsUp_Clicked(clickedItem);
                                                                })
                                                            }.Bind(
                                                                    ImageButton.SourceProperty,
                                                                    nameof(ModelComment.IsLike),
                                                                    converter: new BoolToImageLikeConverter()
                                                            ).Bind(ImageButton.CommandParameterProperty, ".")

                                                        },

                                                        new Label
                                                        {
                                                            Margin=new Thickness(5,6,0,0),
                                                            FontSize=16,
                                                            FontAutoScalingEnabled = true,
                                                            FontFamily = Utils.ProgramFontName,
                                                            TextColor = Colors.Black,
                                                        }.Bind(Label.TextProperty,nameof(ModelComment.LikeCount),
                                                            BindingMode.OneWay,
                                                            stringFormat: "{0:N0}" ),

                                                        new Border
                                                        {
                                                            HeightRequest=24,
                                                            WidthRequest=24 ,
                                                            HorizontalOptions = LayoutOptions.End,
                                                            VerticalOptions =LayoutOptions.Start,
                                                            StrokeThickness=0,
                                                            Margin = new Thickness(50,5,0,0),
                                                            Content = new ImageButton
                                                            {
                                                                Source="d_thumbsdown.png",
                                                                Margin=new Thickness(0,0,0,0),
                                                                Command =new Command<ModelComment>((clickedItem) =>
                                                                {
                                                                    ButtonThumbsDown_Clicked(clickedItem);
                                                                })
                                                            }.Bind(
                                                                    ImageButton.SourceProperty,
                                                                    nameof(ModelComment.IsDislike),
                                                                    converter: new BoolToImageDislikeConverter()
                                                                ).Bind(ImageButton.CommandParameterProperty, ".")
                                                        },


                                                        new Label
                                                        {
                                                            Margin=new Thickness(5,6,0,0),
                                                            FontSize=16,
                                                            FontAutoScalingEnabled = true,
                                                            FontFamily = Utils.ProgramFontName,
                                                            TextColor = Colors.Black,

                                                        }.Bind(Label.TextProperty,nameof(ModelComment.DislikeCount),
                                                             BindingMode.OneWay,
                                                            stringFormat: "{0:N0}"),


                                                        new Border
                                                        {
                                                            HeightRequest=24,
                                                            WidthRequest=24 ,
                                                            HorizontalOptions = LayoutOptions.End,
                                                            VerticalOptions =LayoutOptions.Start,
                                                            StrokeThickness=0,
                                                            Margin = new Thickness(50,5,0,0),
                                                            Content = new ImageButton
                                                            {
                                                                Source="d_comment.png",
                                                                Margin=new Thickness(0,0,0,0),
                                                                Command =new Command<ModelComment>((clickedItem) =>
                                                                {
                                                                    ButtonSubCommands_Clicked(clickedItem);
                                                                })
                                                            }.Bind(ImageButton.CommandParameterProperty, ".")
                                                        },

                                                         new Label
                                                        {
                                                            Margin=new Thickness(5,6,0,0),
                                                            FontSize=16,
                                                            FontAutoScalingEnabled = true,
                                                            FontFamily = Utils.ProgramFontName,
                                                            TextColor = Colors.Black,

                                                        }.Bind(Label.TextProperty,nameof(ModelComment.SubCommentCount),
                                                            BindingMode.OneWay,
                                                            stringFormat: "{0:N0}")
                                                    }
                                            }.Row(2)
                                        }
                                    }
                                };

                                return frame;
                            })
                        }.Row(7).Invoke(webView=>{ webView.IsVisible = isCommentAllowed; }),


                        //Yeni yorum gönder
                        new VerticalStackLayout
                        {
                            Spacing=10,
                            Margin = new Thickness(0,10,0,5),

                            Children =
                            {

                                new Label
                                {
                                    Margin=new Thickness(0,20,0,0),
                                    FontSize=18,
                                    FontAttributes = FontAttributes.Bold,
                                    HorizontalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Text="Yeni Yorum Ekle",
                                    FontFamily= Utils.ProgramFontName
                                }.Assign(out Label lblAddNewComment),



                                new Editor
                                {
                                    Placeholder="400 karaktere kadar yorumunuzu buraya ekleyebilirsiniz...",
                                    AutoSize = EditorAutoSizeOption.Disabled,
                                    HeightRequest=100,
                                    Margin = new Thickness(10),
                                    BackgroundColor = Colors.White,

                                }.Assign(out Editor commentEditor).Invoke(commentEditor=> commentEditor.TextChanged+= (sender,args)=>{
                                    if (commentEditor.Text.Length > 400)
                                    {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        commentEditor.Text = commentEditor.Text.Substring(0, 400);
                                    });
                                    }




                                }),


                                new Button
                                {
                                    Margin=new Thickness(65,0,65,0),
                                    FontAttributes = FontAttributes.Bold,
                                    BackgroundColor = Utils.ColorFontBlack,
                                    TextColor = Colors.White,
                                    FontFamily =  Utils.ProgramFontName,
                                    CornerRadius = 6,
                                    FontSize = 16,
                                    Text="Gönder"
                                }.Assign(out Button btnSendComment).Invoke(btn=> btn.Clicked+= async (sender,args)=>
                                {
                                    // Only a comment with text is sent, and only a sent one is confirmed.
                                    if (string.IsNullOrWhiteSpace(commentEditor.Text) || !await serviceComment.PostComment(News.Id,"Mobil kullanıcı", commentEditor.Text,"")) return;

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        commentEditor.Text =commentEditor.Text="";
                                    });

                                    Utils.ShowAllert("Yorumlarınız iletilmiştir.", "", "Tamam");
                                })
                                
                            }
                            }.Row(8)



                    }
                }
            };



            Content = scrollView;


            RunHeight();
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
        });
    }
    private async void ButtonSubCommands_Clicked(ModelComment Comment)
    {
        try
        {
            PageCommentSubs page = new(Comment);
             await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }



    async void ButtonThumbsUp_Clicked(ModelComment Comment)
    {
        try
        {
            int likeChange = 0;
            int dislikeChange = 0;

            if (Comment.IsLike == true)
            {

                Comment.IsLike = false;
                Comment.LikeCount--;
                serviceCommentStored.RemoveFavorites(Comment.Id);
                serviceComment.PostVoteLikeDown(Comment.Id);

            }
            else
            {
                if (Comment.IsDislike == true)
                {
                    Comment.IsDislike = false;
                    Comment.DislikeCount--;
                    serviceCommentStored.RemoveFavorites(Comment.Id);
                    serviceComment.PostVoteDislikeDown(Comment.Id);
                    dislikeChange--;
                }
                Comment.IsLike = true;
                Comment.LikeCount++;
                likeChange++;
                serviceCommentStored.AddFavorites(
                    new ModelStoredComment
                    {
                        CommentId = Comment.Id,
                        isLike = true,
                        isDislike = false,
                        LikeCount= likeChange,
                        DislikeCount=  dislikeChange,
                        Time= DateTime.Now
                        }
                    );
                serviceComment.PostVoteLikeUp(Comment.Id);

            }
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }
    async void ButtonThumbsDown_Clicked(ModelComment Comment)
    {
        try
        {
            int likeChange = 0;
            int dislikeChange = 0;

            if (Comment.IsDislike == true)
            {
                Comment.IsDislike = false;
                Comment.DislikeCount--;
                serviceCommentStored.RemoveFavorites(Comment.Id);
                serviceComment.PostVoteDislikeDown(Comment.Id);
            }
            else
            {
                if (Comment.IsLike == true)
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
                serviceCommentStored.AddFavorites(new ModelStoredComment
                {
                    CommentId = Comment.Id,
                    isLike = false,
                    isDislike = true,
                    LikeCount= likeChange,
                    DislikeCount =dislikeChange,
                    Time =DateTime.Now
                }
                    );
                serviceComment.PostVoteDislikeUp(Comment.Id);

            }
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }

    async void btnLeft_Clicked(object sender, EventArgs e)
    {
        try
        {
            PageArticles page = new(News.Author);
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }

    private async Task RunHeight()
    {

        try
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                webView.HeightRequest = 1600;
            });

            await Task.Delay(1000);
            // Yüksekliği ölçmek için JavaScript'i çalıştır
            string result = await webView.EvaluateJavaScriptAsync("document.body.scrollHeight.toString();").ConfigureAwait(false);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                webView.HeightRequest = Convert.ToDouble(result) + (double)50;
            });
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }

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
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }

    async void ButtonPlus_Clicked()
    {
        try
        {
            if (percent < 300)
            {
                percent += 10;
                labelTitle.FontSize += 2;
            }

            SetPercentage(webView, percent);
        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }
    async void ButtonMinus_Clicked()
    {
        try
        {
            if (percent > 10)
            {
                percent -= 10;
                labelTitle.FontSize -= 2;
            }

            SetPercentage(webView, percent);



        }
        catch (Exception ex)
        {
#if ANDROID
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
#endif
        }
    }

    private async void SetPercentage(WebView webViewDetails, int percent)
    {
        string[] tags = { "body", "p", "span", "h1", "h2", "h3", "h4", "h5", "h6","div" };

        foreach (string tag in tags)
        {
            // Sayfada bu tag'e sahip tüm elementlerin sayısını al
            string countResult = await webViewDetails.EvaluateJavaScriptAsync($"document.getElementsByTagName('{tag}').length;");

            if (int.TryParse(countResult, out int count))
            {
                // Her bir tag için tüm elementleri dön
                for (int i = 0; i < count; i++)
                {
                    // JavaScript ile elementin fontSize özelliğini değiştir
                    await webViewDetails.EvaluateJavaScriptAsync($"document.getElementsByTagName('{tag}')[{i}].style.fontSize = '{percent}%';");
                }
            }

        }

        // Yüksekliği ölçmek için JavaScript'i çalıştır
        string result = await webViewDetails.EvaluateJavaScriptAsync("document.body.scrollHeight.toString();").ConfigureAwait(false);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            webViewDetails.HeightRequest = Convert.ToDouble(result) + (double)20;
        });

    }

    private void Frame_Tapped(object sender, TappedEventArgs e)
    {
        // Tıklanan View'e erişim
        var element = sender as View;

        // Tıklanan View'ın BindingContext'ına erişim
        var item = element?.BindingContext as ModelComment;

        if (item is not null)
        {
            // BindingContext'tan öğeyi al ve buton işlevini çağır
            ButtonSubCommands_Clicked(item);
        }
    }

}
