using Lornezo.Engines;
#if ANDROID
using Android.Widget;
using Microsoft.Maui.Handlers;
#endif

namespace Lornezo;

public partial class App : Microsoft.Maui.Controls.Application
{
	public static bool IsSleep;
	public App()
	{
		InitializeComponent();
		
		MainPage = new AppShell();
		Shell.SetBackgroundColor(MainPage, Utils.ColorBackGroundProgramTitle);
		Shell.SetTitleColor(MainPage, Colors.White);
		Shell.SetForegroundColor(MainPage, Colors.White);
#if ANDROID
		Constructor();
#endif
	}

#if ANDROID
		void Constructor() 
        {
            LabelHandler.Mapper.Add("justify", (handler, view) =>
            {
                if (view.Semantics is Semantics semantics && semantics.Hint == "Justify")
                {
                    ((TextView)handler.PlatformView).JustificationMode = Android.Text.JustificationMode.InterWord;
                }
            });
        }
#endif

	protected override void OnResume()
	{
		IsSleep = false;
		base.OnResume();
	}

	protected override void OnSleep()
	{
		IsSleep = true;
		base.OnSleep();
	}
}
