// Stand-in for Xamarin.Forms.Platform.Android's Xamarin.Forms.Forms: Init sets up the Forms core
// for an activity (platform services, flags, idiom, exported renderers, the app's drawables).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		static readonly List<string> _flags = new List<string>();

		public static bool IsInitialized { get; private set; }

		public static Context Context { get; private set; }

		// Flags are read by Init, so they are set before it; an activity created again in the same
		// process (after Init) sets them again, which changes nothing.
		public static void SetFlags(params string[] flags)
		{
			if (IsInitialized && flags.All(_flags.Contains))
				return;
			if (IsInitialized)
				throw new InvalidOperationException($"{nameof(SetFlags)} must be called before {nameof(Init)}");
			foreach (var flag in flags)
				if (!_flags.Contains(flag))
					_flags.Add(flag);
		}

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;

			Device.SetFlags(_flags.ToArray());
			Device.PlatformServices = new AndroidPlatformServices(activity);
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(null);
			ResourceManager.Init(activity?.GetType().Assembly);
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

			IsInitialized = true;
		}
	}
}
