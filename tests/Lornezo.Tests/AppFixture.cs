using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Lornezo.Device;
using Lornezo.Engines;
using Lornezo.NewsApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lornezo.Tests;

/// <summary>
/// One news API stand-in with the tests' data, and one phone running the app against it, shared
/// by every test: the app is started once, as a user starts it.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public string Url { get; }
    public string DataDirectory { get; }
    public Phone Phone { get; }
    public Page StartPage { get; }
    readonly WebApplication server;

    public AppFixture()
    {
        var root = Directory.CreateTempSubdirectory("lornezo-tests").FullName;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        string dataFile = Path.Combine(root, "news.json");
        File.WriteAllText(dataFile, JsonSerializer.Serialize(TestData.Make(), NewsServer.Json));
        server = NewsServer.Build(new[] { "--urls", Url, "--data", dataFile });
        server.Start();

        DataDirectory = Path.Combine(root, "phone");
        Phone = new Phone(Url, DataDirectory, TextWriter.Null);
        StartPage = Phone.Loop.Invoke(() => Phone.CurrentPage);
    }

    public void Dispose() => server.StopAsync().Wait();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>What every test does through the phone: typed commands and reading the screen.</summary>
[Collection("app")]
public abstract class AppTest
{
    protected readonly AppFixture App;
    protected Phone Phone => App.Phone;

    protected AppTest(AppFixture app)
    {
        App = app;
        Utils.DomainName = app.Url;
    }

    protected string Run(string command) => Phone.Run(command);

    protected Page Current => Phone.Loop.Invoke(() => Phone.CurrentPage);

    /// <summary>Leaves every pushed page and opens a flyout entry.</summary>
    protected string Go(string route)
    {
        while (Phone.Loop.Invoke(() => Phone.Shell.Navigation.NavigationStack.Count) > 1)
            Run("back");
        return Run("go " + route);
    }

    /// <summary>Touches the first drawn view that matches.</summary>
    protected string Tap(Func<View, bool> match)
    {
        int index = Phone.Screen.Touchables.FindIndex(v => match(v));
        Assert.True(index >= 0, "nothing to touch like that on " + Current.GetType().Name);
        return Run("tap " + (index + 1));
    }

    /// <summary>Touches the item (a view with a tap recognizer) bound to the model with this Id.</summary>
    protected string TapItem(string id) =>
        Tap(v => v.GestureRecognizers.Count > 0 && IdOf(v.BindingContext) == id);

    /// <summary>Touches a button by its text, or an image button by its image (and item).</summary>
    protected string TapButton(string textOrImage, string id = null) =>
        Tap(v => (v is Button b && b.Text == textOrImage
                  || v is ImageButton ib && ib.Source is FileImageSource f && f.File.StartsWith(textOrImage))
                 && (id == null || IdOf(v.BindingContext) == id));

    protected string Type(string text)
    {
        int index = Phone.Screen.Touchables.FindIndex(v => v is Editor);
        return Run($"type {index + 1} {text}");
    }

    protected static string IdOf(object model) =>
        model?.GetType().GetProperty("Id")?.GetValue(model) as string;

    protected T Field<T>(object owner, string name) =>
        Phone.Loop.Invoke(() => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.GetValue(owner));

    protected string AppFile(string name) => Path.Combine(App.DataDirectory, name);

    protected string Get(string path) => new HttpClient().GetStringAsync(App.Url + path).Result;
}
