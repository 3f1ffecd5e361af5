// Stand-in for Mono.Android's Android.App.Application members: the application context (set by
// the host when it creates the Application, as Android has one per process), the activity
// lifecycle callbacks, and the folder that stands for the app's
// private data directory (the host sets it; default: RALMETRA_ANDROID_DATA or a temp folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.App
{
	public partial class Application
	{
		static string _dataFolder;

		public static Android.Content.Context Context { get; internal set; }

		public static string DataFolder
		{
			get
			{
				if (_dataFolder == null)
				{
					var fromEnvironment = Environment.GetEnvironmentVariable("RALMETRA_ANDROID_DATA");
					_dataFolder = string.IsNullOrEmpty(fromEnvironment)
						? Path.Combine(Path.GetTempPath(), "ralmetra-android")
						: fromEnvironment;
				}

				return _dataFolder;
			}
			set => _dataFolder = value;
		}

		public override Android.Content.Context ApplicationContext => this;

		readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (_lifecycleCallbacks)
			{
				_lifecycleCallbacks.Add(callback);
			}
		}

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (_lifecycleCallbacks)
			{
				_lifecycleCallbacks.Remove(callback);
			}
		}

		internal void DispatchActivity(Action<IActivityLifecycleCallbacks> call)
		{
			IActivityLifecycleCallbacks[] callbacks;
			lock (_lifecycleCallbacks)
			{
				callbacks = _lifecycleCallbacks.ToArray();
			}

			foreach (var callback in callbacks)
			{
				call(callback);
			}
		}

		/// <summary>Android calls it on emulated processes only; the host calls it when it ends the app.</summary>
		public virtual void OnTerminate() { }

		public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
		{
			void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}
}
