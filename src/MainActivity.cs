/*
 * Android launcher activity that hosts the MAUI app under a splash theme and handles the listed
 * configuration changes itself.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Lornezo;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
