/*
 * Shows one author's columns as a list of coloured cards inside a pull-to-refresh view. The
 * constructor builds the tree once and binds a BindableLayout to ArticleList; arriving at the page
 * sets IsRefreshing, whose Refreshing event calls GetArticles to load the columns through
 * ServiceArticle and colour each by whether its id is among the read ones. A tap on a card goes
 * through Article_Tapped to GetArticleDetail, which records the read id, recolours the card in
 * place and pushes PageArticleDetails. ArticleList is the state every step shares.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Lornezo.Engines;
using Lornezo.Models;

namespace Lornezo.Pages;

/// <summary>
/// One author's columns. Columns already read on this device (ReadArticles_&lt;author id&gt;.txt)
/// are shown in the read colour; a tap marks the column read and opens it.
/// </summary>
public class PageArticles : PageLayoutMain
{
    /// <summary>
    /// One collection for the page's lifetime: the layout is bound to this instance, so reloads
    /// clear and refill it rather than assign a new one, which the layout would not see.
    /// </summary>
    private ObservableCollection<ModelArticle> ArticleList = new ObservableCollection<ModelArticle>();
    private ServiceArticle service = new ServiceArticle();
    private RefreshView refreshView = new RefreshView();
    private ModelAuthor Author;

    public PageArticles(ModelAuthor Author)
    {
        try
        {
            this.Author = Author;

            ScrollView scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start
            };

            // Builds one card per article; BindableLayout sets each card's BindingContext to its
            // ModelArticle, which the bindings below and Article_Tapped rely on.
            DataTemplate Article = new DataTemplate(() =>
            {
                var border = new Border
                {
                    Margin = new Thickness(10, 2, 10, 2)
                };
                // Bound to the observable Color, so assigning article.Color later repaints this
                // card without rebuilding the list.
                border.SetBinding(Border.BackgroundColorProperty, "Color");

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += Article_Tapped;
                border.GestureRecognizers.Add(tapGesture);

                var lblTitle = new Label
                {
                    Margin = new Thickness(10, 5, 10, 0),
                    FontSize = 17,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2,
                    FontFamily = Utils.ProgramFontName
                };
                lblTitle.SetBinding(Label.TextProperty, nameof(ModelArticle.Title));

                var lblDate = new Label
                {
                    Margin = new Thickness(10, 3, 10, 5),
                    FontSize = 13,
                    FontFamily = Utils.ProgramFontName
                };
                lblDate.SetBinding(Label.TextProperty, nameof(ModelArticle.PublishDate));

                border.Content = new VerticalStackLayout { Children = { lblTitle, lblDate } };
                return border;
            });

            var articlesLayout = new VerticalStackLayout
            {
                Margin = new Thickness(0, 10, 0, 0)
            };
            BindableLayout.SetItemTemplate(articlesLayout, Article);
            BindableLayout.SetItemsSource(articlesLayout, ArticleList);

            scrollView.Content = articlesLayout;
            // Refreshing fires both for a pull and for IsRefreshing being set in OnNavigatedTo, so
            // all loading goes through this one handler.
            refreshView.Refreshing += RefreshView_Refresh;
            refreshView.Content = scrollView;
            PageTitle.Text = Utils.ToUpper(Author.Name);
            PageMain.Children.Add(refreshView);
            Content = Full;
        }
        catch (Exception ex)
        {
            // A failure while building is logged and leaves the page with whatever was built
            // before it.
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        try
        {
            base.OnNavigatedTo(args);
            // Setting this starts a load each time the page is navigated to.
            refreshView.IsRefreshing = true;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    private void RefreshView_Refresh(object sender, EventArgs e)
    {
        try
        {
            GetArticles();
            refreshView.IsRefreshing = false;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetArticles()
    {
        try
        {
            // Both reads come before Clear, so if fetching throws, the previously shown columns
            // stay; a failure inside the loop leaves a partly filled list.
            var Articles = await service.GetArticles(Author.Id);
            var ReadArticles = service.GetReadArticles(Author.Id);

            ArticleList.Clear();
            foreach (var item in Articles)
            {
                // Example: if the read list holds "42", the column with Id "42" gets
                // ColorArticletListItemsRead and every other column ColorBackGroundAll.
                item.Color = ReadArticles.Contains(item.Id) ? Utils.ColorArticletListItemsRead : Utils.ColorBackGroundAll;
                ArticleList.Add(item);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetArticleDetail(ModelArticle article)
    {
        try
        {
            // Saved before navigating, so the next GetArticles also finds this id read; the colour
            // is set directly so the card changes now, without a reload.
            service.SetReadArticles(new List<string> { article.Id }, Author.Id);
            article.Color = Utils.ColorArticletListItemsRead;

            PageArticleDetails page = new PageArticleDetails(article, Author.Id);
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    private void Article_Tapped(object? sender, TappedEventArgs e)
    {
        // The sender is the tapped card; a sender without a ModelArticle binding context is
        // ignored.
        var article = ((View)sender)?.BindingContext as ModelArticle;
        if (article != null)
            GetArticleDetail(article);
    }
}
