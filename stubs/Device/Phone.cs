// Stand-in for the phone that runs the app: it starts the app as MainApplication does, gives it
// its platform services and a main thread, and takes typed touches.
using System.Reflection;
using System.Text;
using Lornezo.Engines;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Lornezo.Device;

public class Phone
{
    const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

    public MainLoop Loop { get; }
    public Screen Screen { get; } = new();
    public Application App { get; private set; }
    public Shell Shell => (Shell)App.Windows[0].Page;
    public Page CurrentPage => Shell.CurrentPage;

    readonly TextWriter output;
    readonly StringBuilder printed = new();
    readonly object runLock = new();
    List<View> touchables = new();

    // Workers of the thread pool that stay busy while the app is idle (none in a console; a
    // test runner blocks some): the fewest seen before any command.
    int idleWorkers;

    /// <summary>
    /// Starts the app against the news site at domain, with its data folder at dataDirectory.
    /// Everything printed goes to output as well as to the answers of Run.
    /// </summary>
    public Phone(string domain, string dataDirectory, TextWriter output)
    {
        this.output = output;
        Utils.DomainName = domain.TrimEnd('/');
        Directory.CreateDirectory(dataDirectory);

        idleWorkers = MainLoop.IdleWorkers();
        Loop = new MainLoop(Print);
        DispatcherProvider.SetCurrent(Loop);
        PhoneDevice.Install(new PhoneFileSystem(dataDirectory), new PhoneApps(Print), new PhoneDevice());

        Loop.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            var context = new MauiContext(new PhoneServices(mauiApp.Services, (Func<Page, AlertArguments, Task<bool>>)Alert));
            App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            var window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));

            var windowHandler = new PhoneWindowHandler();
            windowHandler.SetMauiContext(context);
            window.Handler = windowHandler;
            var shellHandler = new PhoneViewHandler();
            shellHandler.SetMauiContext(context);
            window.Page.Handler = shellHandler;

            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return true;
        });
        Loop.WaitUntilQuiet(idleWorkers, TimeSpan.FromSeconds(30));
    }

    /// <summary>Alerts are printed and answered at once with their (cancel) button.</summary>
    Task<bool> Alert(Page page, AlertArguments alert)
    {
        Print($"ALERT {alert.Title}: {alert.Message} [{alert.Cancel}]");
        return Task.FromResult(false);
    }

    public void Print(string text)
    {
        lock (printed)
        {
            printed.AppendLine(text);
            output.WriteLine(text);
            output.Flush();
        }
    }

    /// <summary>
    /// Runs one typed command on the main thread, waits until the page is quiet, and gives back
    /// what was printed meanwhile (the page is drawn after each command that changes it).
    /// </summary>
    public string Run(string command)
    {
        lock (runLock)
        {
            int start;
            lock (printed) start = printed.Length;
            var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            Act(() => Execute(verb, words));
            if (verb is "tap" or "type" or "refresh" or "back" or "go" or "show")
                Loop.Invoke(() => { Show(); return true; });
            lock (printed) return printed.ToString(start, printed.Length - start);
        }
    }

    /// <summary>Runs an action on the main thread, as a touch would, and waits until the page is quiet.</summary>
    public void Act(Action action)
    {
        idleWorkers = Math.Min(idleWorkers, MainLoop.IdleWorkers());
        Loop.Invoke(() => { action(); return true; });
        Loop.WaitUntilQuiet(idleWorkers, TimeSpan.FromSeconds(30));
    }

    void Execute(string verb, string[] words)
    {
        switch (verb)
        {
            case "tap":
                Touch(Touchable(words));
                break;
            case "type":
                if (Touchable(words) is Editor editor) editor.Text = words.Length > 2 ? words[2] : "";
                else Print("not an editor");
                break;
            case "refresh":
                var refresh = Descendants(CurrentPage).OfType<RefreshView>().FirstOrDefault();
                if (refresh != null) refresh.IsRefreshing = true;
                else Print("nothing to refresh here");
                break;
            case "back":
                _ = Shell.Navigation.PopAsync();
                break;
            case "menu":
                Menu();
                break;
            case "go":
                _ = Shell.GoToAsync("///" + (words.Length > 1 ? words[1] : ""));
                break;
            case "show":
            case "quit":
            case "":
                break;
            default:
                Print("commands: show, tap N, type N TEXT, refresh, back, menu, go ROUTE, quit");
                break;
        }
    }

    void Show()
    {
        Print("=== " + CurrentPage.GetType().Name);
        Print(Screen.Draw(CurrentPage));
        touchables = Screen.Touchables.ToList();
    }

    void Menu()
    {
        Print("=== menu");
        foreach (var item in Shell.Items)
            Print($"{item.Items[0].Route}: {item.Title}");
        Print(Screen.Draw((Element)Shell.FlyoutFooter));
        touchables = Screen.Touchables.ToList();
    }

    View Touchable(string[] words)
    {
        if (words.Length > 1 && int.TryParse(words[1], out int n) && n >= 1 && n <= touchables.Count)
            return touchables[n - 1];
        Print("no such number; type show");
        return null;
    }

    /// <summary>A touch: the button's click, or the tap recognizer's Tapped and Command.</summary>
    static void Touch(View view)
    {
        if (view is IButtonController button)
        {
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
            return;
        }
        foreach (var tap in view?.GestureRecognizers.OfType<TapGestureRecognizer>() ?? Enumerable.Empty<TapGestureRecognizer>())
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!
                .Invoke(tap, new object[] { view, null });
    }

    static IEnumerable<Element> Descendants(Element element) =>
        new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

    /// <summary>The app's services, plus the platform's alert dialog.</summary>
    class PhoneServices : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider inner;
        readonly object alert;

        public PhoneServices(IServiceProvider inner, object alert)
        {
            this.inner = inner;
            this.alert = alert;
        }

        public object GetService(Type serviceType) => inner.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            Equals(serviceKey, AlertKey) && serviceType.IsInstanceOfType(alert)
                ? alert
                : (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
    }
}
