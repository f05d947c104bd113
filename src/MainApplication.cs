/*
 * Android application class that hands MAUI app construction to MauiProgram.CreateMauiApp. It
 * keeps the handle constructor that the Android runtime calls.
 */
using System;
using Android.App;
using Android.Runtime;

namespace Lornezo;

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => Lornezo.MauiProgram.CreateMauiApp();
}
