/*
 * Builds the app's flyout navigation from a fixed list of entries, each pairing a title and route
 * with an already-built page. The constructor turns each entry, in list order, into a flyout item
 * holding one section and one content, and makes the first one current. One shared template draws
 * every flyout entry as a bold label bound to its Title. A footer row of image buttons hands fixed
 * links to the system launcher, and an image fills the title bar.
 */
using Lornezo.Engines;

namespace Lornezo;

/// <summary>
/// Holds one flyout entry: the text shown, the shell route and the page object that GetItem wraps
/// in a ShellContent.
/// </summary>
public class NavigaitonItems
{
	public string Title;
	public string Route;
	public object Page;
}

public partial class AppShell : Microsoft.Maui.Controls.Shell
{
	/// <summary>
	/// List order sets flyout order, and the first entry becomes the start page. Every page here is
	/// created when the shell is constructed, because field initializers run before the constructor
	/// body, so no page is built lazily on first visit.
	/// </summary>
	private List<NavigaitonItems> navlist = new List<NavigaitonItems>()
	{
		new NavigaitonItems(){Title="Ana Sayfa", Route="anasayfa", Page=new Pages.PageMain("Ana Sayfa")},
		new NavigaitonItems(){Title="Dünya'm", Route="dunyam", Page=new Pages.PageMyWorld()},
		new NavigaitonItems(){Title="Piyasalar", Route="piyasalar", Page=new Pages.PageMarkets("Piyasalar")},
		new NavigaitonItems(){Title="Son Dakika", Route="sondakika", Page=new Pages.PageNews("Son Dakika", "lastminute")},
		new NavigaitonItems(){Title="Yazarlar", Route="yazarlar", Page=new Pages.PageAuthors("Tüm Yazarlar")},
		new NavigaitonItems(){Title="Günün Yazarları", Route="gununyazarlari", Page=new Pages.PageAuthorsDaily("Günün Yazarları")},
		new NavigaitonItems(){Title="Tüm Haberler", Route="tumhaberler", Page=new Pages.PageNewsAll("Tüm Haberler")},
		new NavigaitonItems(){Title="Künye - lornezo.com", Route="kunyeweb", Page=new PageTag("Künye - Dünya.com", false)},
		new NavigaitonItems(){Title="Künye - Dünya Gazetesi", Route="kunyepaper", Page=new PageTag("Künye - Dünya Gazetesi", true)},
		new NavigaitonItems(){Title="Yasal Uyarı", Route="yasaluyari", Page=new Pages.PageCopyright()},
		new NavigaitonItems(){Title="Ayarlar", Route="ayarlar", Page=new Pages.PageSettings("Ayarlar")},
	};

	/// <summary>
	/// Wraps a page in the item, section and content levels that Shell requires. AsSingleItem gives
	/// each item exactly one flyout row.
	/// </summary>
	private FlyoutItem GetItem(string title, string icon, string route, object page)
	{
		FlyoutItem item = new FlyoutItem();
		item.Title = title;
		item.FlyoutDisplayOptions = FlyoutDisplayOptions.AsSingleItem;

		ShellSection shellSection = new ShellSection();
		shellSection.Title = title;
		shellSection.Route = route;

		ShellContent dashboardPage = new ShellContent { Content = page };
		shellSection.Items.Add(dashboardPage);

		item.Items.Add(shellSection);
		
		return item;
	}

	public AppShell()
	{
		InitializeComponent();

		// SHELL ------
		FlyoutHeaderBehavior = FlyoutHeaderBehavior.CollapseOnScroll;
		FlyoutBehavior = FlyoutBehavior.Flyout;
		FlyoutBackgroundColor = Utils.ColorFontBlack;

		// Applied to every flyout item: a one-row grid whose label takes its text from the item's
		// Title, which GetItem sets from the list entry.
		DataTemplate headerTemplate = new DataTemplate(() =>
		{
			var stackLayout = new Grid() { };
			stackLayout.RowDefinitions = new RowDefinitionCollection()
			{
				new RowDefinition
				{
					Height = GridLength.Auto
				}
			};

			var labelCode = new Label
			{
				FontSize = 18,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(10, 20, 0, 20),
				FontAttributes = FontAttributes.Bold,
				FontFamily = Utils.ProgramFontName,
				TextColor = Utils.ColorBackGroundAll
			};
			labelCode.SetBinding(Label.TextProperty, "Title");

			Grid.SetRow(labelCode, 0);

			stackLayout.Children.Add(labelCode);

			return stackLayout;
		});

		Shell.SetItemTemplate(this, headerTemplate);

		// Adds items in list order; only index 0 sets CurrentItem, so the shell opens on the first
		// entry.
		for (int i = 0; i < navlist.Count; i++)
		{
			FlyoutItem flyItem = GetItem(navlist[i].Title, "", navlist[i].Route, navlist[i].Page);
			Items.Add(flyItem);
			if (i == 0)
				CurrentItem = flyItem;
		}


		// Define the footer with the social media and subscription buttons
		HorizontalStackLayout footerArea = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Center, Spacing = 10 };
		footerArea.Children.Add(new ImageButton
		{
			Source = "tiktok.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://www.tiktok.com/@dunyagazetesi?_t=8rE71KxaTW3&_r=1"))
		});
		footerArea.Children.Add(new ImageButton
		{
			Source = "twitter.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://twitter.com/dunyagazetesii"))
		});
		footerArea.Children.Add(new ImageButton
		{
			Source = "instagram.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://www.instagram.com/dunyagazetesi"))
		});
		footerArea.Children.Add(new ImageButton
		{
			Source = "facebook.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://www.facebook.com/dunyagazetesi/"))
		});
		footerArea.Children.Add(new ImageButton
		{
			Source = "linkedin.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://www.linkedin.com/company/example-media/"))
		});
		footerArea.Children.Add(new ImageButton
		{
			Source = "subscribe.png",
			WidthRequest = 32, HeightRequest = 32,
			Command = new Command(() => OpenSocialMedia("https://abone.lornezo.example/index.php?route=account/yeniabone"))
		});
		// A height of 70 fits the 20 units of top padding plus the 32-unit buttons.
		this.FlyoutFooter = new StackLayout
		{
			Padding = new Thickness(0, 20, 0, 0),
			Children = { footerArea },
			HeightRequest = 70
		};

		// The negative left margin moves the title image 60 units to the left of where the title
		// view would place it.
		Shell.SetTitleView(this, new Image 
		{ 
			Aspect= Aspect.Fill,
			HeightRequest=36, WidthRequest = 120,
			Source = "d_baslik.png", Margin = new Thickness(-60,0,0,0)
		});
	}

	/// <summary>
	/// Hands the link to the platform launcher, which opens it outside the app in whatever handles
	/// that link.
	/// </summary>
	void OpenSocialMedia(string url)
	{
		Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(url);
	}
}
