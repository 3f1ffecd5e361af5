// Stand-in for Mono.Android's Android.App.Application statics: the application context (the first
// Application created, as Android has one per process) and the folder that stands for the app's
// private data directory (the host sets it; default: RALMETRA_ANDROID_DATA or a temp folder).
using System;
using System.IO;

namespace Android.App
{
	public partial class Application
	{
		static string _dataFolder;

		public static Android.Content.Context Context { get; set; }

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
	}
}
