// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts the
// app. LoadApplication takes the app's MAUI Application and keeps it for the host stand-in, which
// shows its pages. A back press goes to the app's window, and finishes the activity if no page handles it.
using System;
using System.Linq;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		public FormsAppCompatActivity()
		{
		}

		// The app the activity shows; set by LoadApplication.
		public Microsoft.Maui.Controls.Application LoadedApplication { get; private set; }

		protected void LoadApplication(Microsoft.Maui.Controls.Application application)
		{
			LoadedApplication = application ?? throw new ArgumentNullException(nameof(application));
		}

		// As on a device: the window's top modal page, else its page, gets the back press; unhandled,
		// the activity's default back runs.
		public override void OnBackPressed()
		{
			if ((LoadedApplication?.Windows.FirstOrDefault() as Microsoft.Maui.IWindow)?.BackButtonClicked() != true)
				base.OnBackPressed();
		}
	}
}
