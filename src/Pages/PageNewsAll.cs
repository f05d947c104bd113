/*
 * Lists the news categories as single-column colored rows in a pull-to-refresh view; tapping a row
 * pushes a PageNews for that category. GetCategories fetches on a worker thread and hands the
 * result to Update on the main thread. Update merges it into the bound CategoryList, using
 * tosearch as the list applied last. The first fetch starts in the constructor, and each
 * pull-to-refresh starts another.
 */
using Lornezo.Engines;
using Lornezo.Models;
using Lornezo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Lornezo.Pages;

public class PageNewsAll : PageLayoutMain
{
    ObservableCollection<ModelCategory> CategoryList = [];
    /// <summary>
    /// Scratch list that Update refills with the categories not present in the previous result.
    /// </summary>
    ObservableCollection<ModelCategory> toadd = new ObservableCollection<ModelCategory>();
    /// <summary>
    /// Copy of the last list Update applied. The diff removes matched entries from it, and it is
    /// reset afterwards.
    /// </summary>
    List<ModelCategory> tosearch = [];
    ServiceCategory service = new ServiceCategory();
    RefreshView refreshView = new RefreshView();
    
    public PageNewsAll(string Title)
    {
        try
        {
            

            // Started without awaiting. The list fills in later, when Update runs on the main
            // thread.
            _ = GetCategories();
            refreshView.Refreshing += RefreshView_Refresh;
            var scrollView = new ScrollView()
            {
                VerticalOptions = LayoutOptions.Start
            };

            // A vertical grid with span 1 puts one category per row.
            var categoryView = new CollectionView()
            {
                ItemsSource = CategoryList,
                SelectionMode = SelectionMode.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical),

                ItemTemplate = new DataTemplate(() =>
                {
                    var border = new Border()
                    {
                        Margin = new Thickness(10, 2, 10, 2),
                        BackgroundColor = Utils.ColorBackGroundAll,
                        HeightRequest = 60
                    };
                    // Each row's background comes from the category's Color property.
                    border.SetBinding(Border.BackgroundColorProperty, new Binding("Color"));
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += Tap_Tapped;
                    border.GestureRecognizers.Add(tap);
                    var title = new Label
                    {
                        Margin = new Thickness(10, 0, 3, 0),
                        MaxLines = 1,
                        FontSize = 19,
                        FontFamily = Utils.ProgramFontName,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Utils.ColorFontBlack,
                        VerticalOptions = LayoutOptions.Center
                    };
                    title.SetBinding(Label.TextProperty, "Name");
                    border.Content = title;
                    return border;
                })
            };
            scrollView.Content = categoryView;
            refreshView.Content = scrollView;
           
            PageMain.Children.Add(refreshView);
            PageTitle.Text = Title;
            Content = Full;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    public async Task GetCategories()
    {
        // Runs on a worker thread. Update changes the bound CategoryList, so it runs on the main
        // thread.
        await Task.Factory.StartNew(() => {
            try
            {
                // The blocking .Result holds only the worker thread. Errors are logged here, so
                // the awaited task itself completes without failing.
                List<ModelCategory> category = service.GetCategories().Result;
                MainThread.BeginInvokeOnMainThread(() => Update(category, CategoryList));
            }
            catch (Exception ex)
            {
                Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
            }
        });
    }

    public async Task GetCategoryDetail(ModelCategory input)
    {
        try
        {
            // The category name becomes the page title, and its id picks the feed and the cache
            // file of PageNews.
            PageNews pageNews = new PageNews(input.Name, input.Id);
            await Application.Current.MainPage.Navigation.PushAsync(pageNews);
        }
        catch(Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    void Tap_Tapped(object sender, TappedEventArgs e)
    {
        ModelCategory? input = (sender as View)?.BindingContext as ModelCategory;
        if (input != null)
        {
            // Not awaited. GetCategoryDetail logs its own failures.
            GetCategoryDetail(input);
        }
    }

    private void RefreshView_Refresh(object sender, EventArgs e)
    {
        try
        {
            // GetCategories is not awaited, so the spinner is cleared as soon as the fetch starts,
            // and the list changes later when Update runs.
            _ = GetCategories();
            refreshView.IsRefreshing = false;
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// Appends the categories to the given collection in their given order.
    /// </summary>
    void AddItems(List<ModelCategory> Categories, ObservableCollection<ModelCategory> ToUpdate)
    {
        try
        {
            foreach (var item in Categories)
            {
                ToUpdate.Add(item);
            }
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

    /// <summary>
    /// A null or empty result returns early and leaves both the shown list and tosearch as they
    /// were.
    /// </summary>
    void Update(List<ModelCategory>? Categories, ObservableCollection<ModelCategory> ToUpdate)
    {
        try
        {
            if (Categories == null || Categories.Count <= 0)
            {
                return;
            }
            else if (ToUpdate.Count == 0)
            {
                AddItems(Categories, ToUpdate);
                tosearch = Categories.ToList();
            }
            else if (Categories.Count < ToUpdate.Count)
            {
                // Fewer categories than shown: the list is rebuilt from the new result.
                ToUpdate.Clear();
                AddItems(Categories, ToUpdate);
            }
            else
            {
                // Example: shown [A,B,C] and new [A,C,D]. A and C are matched and removed from
                // tosearch, and D goes to toadd. D is appended and the leftover B is removed,
                // giving [A,C,D].
                toadd.Clear();
                foreach (var cat in Categories)
                {
                    bool foundInSearchList = false;

                    // Check if the category exists in the search list (tosearch)
                    foreach (var search in tosearch)
                    {
                        // Categories are matched by Id. The later removal from ToUpdate works on
                        // the objects left in tosearch, which are the ones shown earlier.
                        if (cat.Id == search.Id)
                        {
                            foundInSearchList = true;
                            // If found, remove it from the tosearch list
                            tosearch.Remove(search);
                            break;
                        }
                    }

                    // If the category was not found in the search list, add it to the toadd list
                    if (!foundInSearchList)
                    {
                        toadd.Add(cat);
                    }
                }
                

                foreach (var item in toadd)
                {
                    ToUpdate.Add(item);
                }

                foreach (var item in tosearch)
                {
                    ToUpdate.Remove(item);
                }
            }

            // Update the search list (tosearch) to match the current list
            tosearch = Categories.ToList();
        }
        catch (Exception ex)
        {
            Logs.LogException(MethodBase.GetCurrentMethod().DeclaringType.FullName, ex);
        }
    }

   
}
