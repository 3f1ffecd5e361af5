using System;
using System.Collections.Generic;
using Android.App;
using Application = global::Android.App.Application;
using Android.Content;
using Android.Runtime;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.UserPreferences;
using Ralmetra.Utils.Analytics;

namespace Ralmetra
{
	/// <summary>
	/// The older app's application object, as its activities, fragments, loaders and services reach it
	/// (Activity.Application, ApplicationContext, BaseActivity.RalmetraApplication): its preferences and
	/// settings, the start-up state the loaders set (FirstRun, Initialized, OpenLastBookOnStart), which of
	/// its screens is active (the sync service waits while the reader is), the operator sign-in services on
	/// offer and whether to try them on their own, the catalogue's genres and filters, and its analytics.
	/// The current app's application is Ralmetra.Droid.RalmetraApplication; this one is no manifest entry.
	/// </summary>
	public class RalmetraApplication : Application
	{
		private const string PreferencesName = "ralmetra_app";
		private const string FirstRunKey = "first_run";
		private const string ConfirmAdultContentKey = "confirm_adult_content";

		private AppSettings _settings;
		private IGoogleAnalyticsClient _analytics;

		public RalmetraApplication()
		{
		}

		public RalmetraApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Shown on the catalogue when only free books are listed; kept for the process, as the catalogue's
		/// top bar toggles it.
		/// </summary>
		public static bool ShowOnlyFreeBooks { get; set; }

		public ISharedPreferences SharedPreferences => GetSharedPreferences(PreferencesName, FileCreationMode.Private);

		public AppSettings Settings => _settings ??= new AppSettings(SharedPreferences);

		/// <summary>The screen's diagonal in inches, as the start screen measured it.</summary>
		public double Diagonal { get; private set; }

		public void SetDiagonal(double diagonal) => Diagonal = diagonal;

		/// <summary>True until the first start has initialized the databases (InitLoader clears it).</summary>
		public bool FirstRun
		{
			get => SharedPreferences.GetBoolean(FirstRunKey, true);
			set
			{
				var editor = SharedPreferences.Edit();
				editor.PutBoolean(FirstRunKey, value);
				editor.Commit();
			}
		}

		/// <summary>Whether adult-only titles ask before they open; the answer "do not ask again" clears it.</summary>
		public bool ConfirmAdultContent
		{
			get => SharedPreferences.GetBoolean(ConfirmAdultContentKey, true);
			set
			{
				var editor = SharedPreferences.Edit();
				editor.PutBoolean(ConfirmAdultContentKey, value);
				editor.Commit();
			}
		}

		public bool Initialized { get; set; }

		public bool OpenLastBookOnStart { get; set; }

		public bool IsReadActivityActive { get; set; }

		public bool IsTabsActivityActive { get; set; }

		public bool IsBralelorServiceAvailable { get; set; }

		public bool IsPlayServiceAvailable { get; set; }

		public bool IsTalvoZoServiceAvailable { get; set; }

		public bool IsSamsungServiceAvailable { get; set; }

		public bool TryAutoLoginWithBralelor { get; set; } = true;

		public bool TryAutoLoginWithPlay { get; set; } = true;

		public bool TryAutoLoginWithTalvoZo { get; set; } = true;

		/// <summary>The phone number the operator (Play) sign-in sends its token request for.</summary>
		public string PhoneNumber { get; set; }

		public List<GenreCountData> Genres { get; set; } = new List<GenreCountData>();

		public string VersionString => PackageManager.GetPackageInfo(PackageName, 0).VersionName;

		/// <summary>The analytics client, made on first use with the app's tracking id.</summary>
		public IGoogleAnalyticsClient Analytics => _analytics ??= new GoogleAnalyticsClient(GetString(Resource.String.ga_trackingId), this);

		public void GASendEvent(string category, string action, string label, long value)
		{
			Analytics.SendEvent(category, action, label, value);
		}

		public void GASendEvent(string category, string action, string label)
		{
			Analytics.SendEvent(category, action, label);
		}
	}
}
