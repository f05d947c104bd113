// Stand-in for CommunityToolkit.Maui.Markup (not served by any registry here): only the members
// that src/Pages/PageArticleDetails.cs calls, written from those calls.
namespace CommunityToolkit.Maui.Markup;

public static class Extensions
{
    /// <summary>Places the view in a grid row.</summary>
    public static TView Row<TView>(this TView view, int row) where TView : BindableObject
    {
        Grid.SetRow(view, row);
        return view;
    }

    /// <summary>Binds a property of the view to a path of its BindingContext.</summary>
    public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".",
        BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        where TBindable : BindableObject
    {
        bindable.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        return bindable;
    }

    /// <summary>Hands the object out to a variable and back to the initializer.</summary>
    public static TBindable Assign<TBindable, TVariable>(this TBindable bindable, out TVariable variable)
        where TBindable : BindableObject, TVariable
    {
        variable = bindable;
        return bindable;
    }

    /// <summary>Runs an action on the object and hands it back.</summary>
    public static TBindable Invoke<TBindable>(this TBindable bindable, Action<TBindable> action) where TBindable : BindableObject
    {
        action(bindable);
        return bindable;
    }
}
