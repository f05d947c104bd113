namespace Lornezo.Pages;

/// <summary>
/// The settings entry of the menu. The app has no settings yet, so the page shows its title.
/// </summary>
public class PageSettings : PageLayoutMain
{
    public PageSettings(string Title)
    {
        PageTitle.Text = Title;
        Content = Full;
    }
}
