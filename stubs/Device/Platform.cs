// Stand-ins for what Android and MAUI's platform layer give the app: storage folders, the
// browser, the launcher, the share sheet, the screen and device facts, and the handlers that tie
// the Window and the Shell to the platform (alerts go through the Window's handler).
using System.Reflection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;

namespace Lornezo.Device;

public class PhoneFileSystem : IFileSystem
{
    public PhoneFileSystem(string dataDirectory)
    {
        AppDataDirectory = dataDirectory;
        CacheDirectory = Path.Combine(dataDirectory, "cache");
        Directory.CreateDirectory(CacheDirectory);
    }

    public string AppDataDirectory { get; }
    public string CacheDirectory { get; }
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

/// <summary>The browser, the launcher and the share sheet: each says what it was asked.</summary>
public class PhoneApps : IBrowser, ILauncher, IShare
{
    readonly Action<string> print;
    public PhoneApps(Action<string> print) => this.print = print;

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        print($"BROWSER opens {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri)
    {
        print($"LAUNCHER opens {uri}");
        return Task.FromResult(true);
    }
    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        print($"LAUNCHER opens file {request.File?.FullPath}");
        return Task.FromResult(true);
    }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    public Task RequestAsync(ShareTextRequest request)
    {
        print($"SHARE \"{request.Title}\": {request.Text}{request.Uri}");
        return Task.CompletedTask;
    }
    public Task RequestAsync(ShareFileRequest request)
    {
        print($"SHARE file {request.File?.FullPath}");
        return Task.CompletedTask;
    }
    public Task RequestAsync(ShareMultipleFilesRequest request)
    {
        print($"SHARE {request.Files?.Count} files");
        return Task.CompletedTask;
    }
}

/// <summary>A 1080 x 2340 Android phone.</summary>
public class PhoneDevice : IDeviceDisplay, IDeviceInfo
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

    public string Model => "Phone";
    public string Manufacturer => "Device stand-in";
    public string Name => "Phone";
    public string VersionString => "14";
    public Version Version => new Version(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;

    /// <summary>Sets what the platform sets at start: the internal SetCurrent/SetDefault hooks.</summary>
    public static void Install(IFileSystem fileSystem, PhoneApps apps, PhoneDevice device)
    {
        SetHook(typeof(FileSystem), "SetCurrent", fileSystem);
        SetHook(typeof(Browser), "SetDefault", apps);
        SetHook(typeof(Launcher), "SetDefault", apps);
        SetHook(typeof(Share), "SetDefault", apps);
        SetHook(typeof(DeviceDisplay), "SetCurrent", device);
        SetHook(typeof(DeviceInfo), "SetCurrent", device);
    }

    static void SetHook(Type type, string name, object implementation) =>
        type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .Invoke(null, new[] { implementation });
}

/// <summary>The Window's platform handler: it has a MauiContext, so alerts get subscribed.</summary>
public class PhoneWindowHandler : ElementHandler<IWindow, object>, IWindowHandler
{
    public PhoneWindowHandler() : base(new PropertyMapper<IWindow, PhoneWindowHandler>()) { }
    protected override object CreatePlatformElement() => new object();
}

/// <summary>The Shell's platform handler: marks the Shell as shown on the platform.</summary>
public class PhoneViewHandler : ViewHandler<IView, object>
{
    public PhoneViewHandler() : base(new PropertyMapper<IView, PhoneViewHandler>()) { }
    protected override object CreatePlatformView() => new object();
}
