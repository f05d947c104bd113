namespace Lornezo;

public static class MauiProgram
{
    /// <summary>
    /// The app's start: MainApplication on Android, or the device stand-in here, calls this.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        return builder.Build();
    }
}
