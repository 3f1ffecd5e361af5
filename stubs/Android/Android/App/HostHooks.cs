// Stand-in for the part of Android's runtime that drives an app's components (ActivityThread):
// the hooks through which the host stand-in (stubs/AndroidHost) gives each component its context
// and intent and calls its lifecycle, as Android does from outside the app.
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Android.OS;

[assembly: InternalsVisibleTo("Ralmetra.AndroidHost")]

namespace Android.App
{
	public partial class Application
	{
		internal void HostAttach(Context baseContext) => AttachBaseContext(baseContext);
		/// <summary>The process's main thread (its loop), where the Application is created.</summary>
		internal static SynchronizationContext MainThread { get; private set; }

		internal void HostCreate()
		{
			MainThread = SynchronizationContext.Current;
			OnCreate();
		}
	}

	public partial class Activity
	{
		internal void HostAttach(Context baseContext, Intent intent)
		{
			AttachBaseContext(baseContext);
			Intent = intent;
		}

		internal void HostCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
		internal void HostStart() => OnStart();
		internal void HostResume() => OnResume();
		internal void HostPause() => OnPause();
		internal void HostStop() => OnStop();
		internal void HostDestroy() => OnDestroy();

		/// <summary>A later intent for a running single-task activity: Android sets it and hands it to OnNewIntent.</summary>
		internal void HostNewIntent(Intent intent) => OnNewIntent(intent);

		internal void HostBackPressed() => OnBackPressed();

		/// <summary>The result of an activity it started for one (or of the system's picker), as Android hands it back.</summary>
		internal void HostActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public abstract partial class Service
	{
		internal void HostAttach(Context baseContext) => AttachBaseContext(baseContext);
		internal void HostCreate() => OnCreate();
		internal void HostDestroy() => OnDestroy();
	}
}
