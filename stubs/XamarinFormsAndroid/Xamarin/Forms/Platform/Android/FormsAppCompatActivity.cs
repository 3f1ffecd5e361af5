// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts the
// app. LoadApplication takes the app's MAUI Application and keeps it for the host stand-in, which
// shows its pages.
using System;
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
	}
}
