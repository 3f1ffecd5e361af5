/*
 * Main Android activity that hosts the Xamarin.Forms app. OnCreate initializes the platform
 * libraries, builds and loads the App, registers USB and media broadcast receivers and asks once
 * for notification permission. Launch and later intents are turned into events: a viewed EPUB
 * becomes a local file path, and an app-URL extra goes to the open-URL hub. Lifecycle overrides
 * drive the inset and keyboard watchers. Between OnPause and OnResume, a USB attach event sets a
 * flag that makes OnResume re-publish the attached Kindle device.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Ralmetra.Droid.Native;
using Ralmetra.Droid.Renderers;
using Ralmetra.Events;
using Ralmetra.Mobile.IoC;
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralmetra.Constants;
using Ralmetra.Theme;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Helpers;
using Naxam.Controls.Platform.Droid;
using Ralmetra.Publication.ExternalEpub;
using Rg.Plugins.Popup;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Kindle.Events;
using Ralmetra.Mobile.Kindle.Extensions;
using System.Reactive.Disposables;
using Ralmetra.Mobile.UI;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client;
using Xamarin.Forms.Platform.Android;
using Java.IO;
using Optional;
using Prism.Ioc;
using Prism;
using Ralmetra.Mobile.Common.Events;
using System.Diagnostics;
using Activity = Android.App.Activity;

using Stream = System.IO.Stream;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid
{
	/// <summary>
	/// SingleTask routes intents aimed at a running instance to OnNewIntent instead of creating a
	/// new activity; the listed configuration changes arrive in OnConfigurationChanged rather than
	/// recreating it.
	/// </summary>
	[Activity(Name = "ralmetra.activities.MainActivity", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenSize)]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		/// <summary>
		/// Bottom bar sizes used by SetupBottomTabBarPageRenderer; only the font size is converted
		/// from dp to sp there.
		/// </summary>
		const int BottomBarHeight = 56;
		const int BottomBarFontSize = 10;
		const int BottomBarIconSize = 20;
		const int BottomBarItemPadding = 8;

		private string Tag => this.GetType().ToString();

		private DroidActivityInsetWatcher _droidActivityInsetWatcher;
		private DroidActivityKeyboardWatcher _droidActivityKeyboardWatcher;

		/// <summary>
		/// Holds at most one USB-attached subscription; assigning a new Disposable disposes the
		/// previous one.
		/// </summary>
		private readonly SerialDisposable _usbDeviceAttachedSubscription = new SerialDisposable();

		private UsbBroadcastReceiver _usbBroadcastReceiver;
		private MediaBroadcastReceiver _mediaBroadcastReceiver;

		/// <summary>
		/// Written from the USB subscription callback and read in OnResume; volatile makes the
		/// write visible across threads.
		/// </summary>
		private volatile bool _shouldCheckKindleAttachedOnResume = false;

		protected override void OnCreate(Bundle bundle)
		{
			Tag.LogDebug($"[{Tag}] OnCreate started");

			var stopwatch = Stopwatch.StartNew();

			DroidAnalyticsClient.Instance.Init(this);

			_droidActivityInsetWatcher = new DroidActivityInsetWatcher();
			_droidActivityKeyboardWatcher = new DroidActivityKeyboardWatcher(this);
			// Devices whose resources disallow landscape are locked to portrait before
			// base.OnCreate runs.
			var canLandscape = Resources.GetBoolean(Resource.Boolean.canLandscape);
			if (!canLandscape)
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}


			base.OnCreate(bundle);

			AppEvents.ResetStateFullDependenciesRequest.Publish();

			Xamarin.Essentials.Platform.Init(this, bundle);
			// Forms flags have to be set before Forms.Init is called below.
			Xamarin.Forms.Forms.SetFlags(new[] { "CollectionView_Experimental" });
			Xamarin.Forms.Forms.SetFlags(new[] { "FastRenderers_Experimental" });
			Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
			Window.SetDarkStyle();

			Popup.Init(this);
			{
				Tag.LogDebug($"{nameof(OnCreate)} {"Init"} after {stopwatch.ElapsedMilliseconds} ms");

				Xamarin.Forms.Forms.Init(this, bundle);
				Tag.LogDebug($"{nameof(OnCreate)} {"Init"} after {stopwatch.ElapsedMilliseconds} ms");

				NControl.Droid.NControlViewRenderer.Init();
				Tag.LogDebug($"{nameof(OnCreate)} after {stopwatch.ElapsedMilliseconds} ms");

				ContextMenu.Droid.ContextMenuViewRenderer.Preserve();
			}
			// A null bundle means a fresh launch rather than a restore, so launch intents are
			// handled only once.
			if (bundle == null)
			{
				HandleActionView(Intent);
				HandleActionOpenInApp(Intent);
			}

			// AndroidInitializer lets Prism register the native dependencies while the App is
			// built.
			var app = new App(new AndroidInitializer());
			app.NavigateToInitialPage();
			this.LogDebug("App created");

			// The renderer's settings are static and are set before LoadApplication.
			SetupBottomTabBarPageRenderer();

			Tag.LogDebug($"{nameof(OnCreate)} App created after {stopwatch.ElapsedMilliseconds} ms");

			LoadApplication(app);
			this.LogDebug("App loaded");

			FullScreenService.Refresh();

			InitBroadcastReceivers();

			HandlePostNotificationPermission();

			stopwatch.Stop();
			Tag.LogDebug($"{nameof(OnCreate)} finished in {stopwatch.ElapsedMilliseconds} ms");
		}

		/// <summary>
		/// The USB filter combines the app's permission action with the system attach and detach
		/// actions. The media filter also needs the "file" data scheme, because Android matches
		/// intents carrying data only against filters that declare their scheme.
		/// </summary>
		private void InitBroadcastReceivers()
		{
			_usbBroadcastReceiver = new UsbBroadcastReceiver();
			var filter = new IntentFilter();
			filter.AddAction("com.ralmetra.ACTION_USB_PERMISSION");
			filter.AddAction("android.hardware.usb.action.USB_DEVICE_ATTACHED");
			filter.AddAction("android.hardware.usb.action.USB_DEVICE_DETACHED");
			RegisterReceiver(_usbBroadcastReceiver, filter);

			_mediaBroadcastReceiver = new MediaBroadcastReceiver();
			var mediaFilter = new IntentFilter();
			mediaFilter.AddAction("android.intent.action.MEDIA_BAD_REMOVAL");
			mediaFilter.AddAction("android.intent.action.MEDIA_CHECKING");
			mediaFilter.AddAction("android.intent.action.MEDIA_EJECT");
			mediaFilter.AddAction("android.intent.action.MEDIA_MOUNTED");
			mediaFilter.AddAction("android.intent.action.MEDIA_NOFS");
			mediaFilter.AddAction("android.intent.action.MEDIA_REMOVED");
			mediaFilter.AddAction("android.intent.action.MEDIA_SCANNER_FINISHED");
			mediaFilter.AddAction("android.intent.action.MEDIA_SCANNER_STARTED");
			mediaFilter.AddAction("android.intent.action.MEDIA_SHARED");
			mediaFilter.AddAction("android.intent.action.MEDIA_UNMOUNTABLE");
			mediaFilter.AddAction("android.intent.action.MEDIA_UNMOUNTED");
			mediaFilter.AddDataScheme("file");
			RegisterReceiver(_mediaBroadcastReceiver, mediaFilter);
		}

		/// <summary>
		/// Resolves a local path without copying. A "file" URI yields its path directly, and a URI
		/// with the "media" authority is looked up through the data column of the content resolver.
		/// Any other URI, an empty cursor or a query exception gives None, and the caller then
		/// falls back to CreateTempFileFromUri.
		/// </summary>
		Option<string> GetPathFromUri(Uri uri)
		{
			if (uri.Scheme == "file")
			{
				return Option.Some(uri.Path);
			}

			if (uri.Authority == "media")
			{
				try
				{
					var cursor = ContentResolver.Query(uri, new[] { MediaStore.Files.FileColumns.Data }, null, null, null);

					if (cursor != null && cursor.MoveToFirst() && cursor.ColumnCount > 0)
					{
						var path = cursor.GetString(0);
						cursor.Close();

						return Option.Some(path);
					}
				}
				catch (Exception ex)
				{
					Tag.LogDebug($"{nameof(GetPathFromUri)} exception: {ex}");
				}
			}

			return Option.None<string>();
		}

		/// <summary>
		/// Copies the content behind the URI into a new cache file named with the
		/// "ralmetra_import_" prefix, a generated middle part and ".epub". It returns that file's
		/// absolute path, or None after logging any exception.
		/// </summary>
		Option<string> CreateTempFileFromUri(Uri uri)
		{
			try
			{
				using (Stream imageStream = ContentResolver.OpenInputStream(uri))
				{
					File file = File.CreateTempFile(
						$"ralmetra_import_",
						".epub",
						CacheDir);

					using (System.IO.FileStream outputStream = System.IO.File.OpenWrite(file.AbsolutePath))
					{
						imageStream.CopyTo(outputStream);
					}

					return Option.Some(file.AbsolutePath);
				}
			}
			catch (Exception ex)
			{
				Tag.LogDebug($"{nameof(CreateTempFileFromUri)} exception: {ex}");
			}

			return Option.None<string>();
		}

		void SetupBottomTabBarPageRenderer()
		{
			BottomTabBarPageRenderer.BackgroundColor = AppTheme.Current
									.BottomTabBarBackground.ToAndroid();
			BottomTabBarPageRenderer.BottomBarHeight = BottomBarHeight;
			// Converts the dp constant to sp and truncates the result to an int.
			BottomTabBarPageRenderer.FontSize = (int)this.DpToSp(BottomBarFontSize);
			BottomTabBarPageRenderer.IconSize = BottomBarIconSize;
			BottomTabBarPageRenderer.IsTranslucent = false;
			BottomTabBarPageRenderer.ItemAlign = ItemAlignFlags.Center;
			BottomTabBarPageRenderer.ItemPadding = new Thickness(BottomBarItemPadding);
			// Uses the font name before the first '#', so a value such as "A.ttf#Name" loads
			// "A.ttf"; a null Resources or Assets leaves the typeface null.
			var typeface = Resources.SomeNotNull()
				.FlatMap(r => r.Assets.SomeNotNull())
				.Map(assets => Typeface.CreateFromAsset(assets, Fonts.Roboto.Split("#")[0]));
			BottomTabBarPageRenderer.Typeface = typeface
				.ValueOr(() => null as Typeface);
		}

		public override void OnRequestPermissionsResult(
			int requestCode,
			string[] permissions,
			[GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// Forwarding to Xamarin.Essentials lets its pending permission requests complete.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		protected override void OnDestroy()
		{
			_droidActivityKeyboardWatcher.Dismiss();
			DroidAnalyticsClient.Instance.ClearActivity(this);

			UiEvents.MainViewDestroyed.Publish();

			// The open-URL handler is reset only when the container exists.
			IoCContainer.Instance.SomeNotNull().MatchSome(
				container =>
				{
					var openAppUrlEventHandler = container.Resolve<Ralmetra.Handlers.IOpenAppUrlEventsHandler>();
					openAppUrlEventHandler.Reset();
				}
			);

			base.OnDestroy();
		}


		protected override void OnPause()
		{
			// Receivers and the inset watcher are released only when the activity is finishing,
			// not on every pause.
			if (IsFinishing)
			{
				UnregisterReceiver(_usbBroadcastReceiver);
				UnregisterReceiver(_mediaBroadcastReceiver);

				_droidActivityInsetWatcher.Stop();
			}

			// While the activity is paused on a supported OS, a USB attach only sets the flag;
			// OnResume then acts on it.
			if (IoCContainer.Instance.Resolve<IKindleAvailabilityService>().IsSupportedMobileOs())
			{
				_usbDeviceAttachedSubscription.Disposable = EventsHub.EventsStream<UsbEvents.DeviceAttached>()
					.Subscribe(_ => { _shouldCheckKindleAttachedOnResume = true; });
			}

			base.OnPause();
			_droidActivityKeyboardWatcher.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Replacing the subscription with an empty disposable ends the listening that was
			// started in OnPause.
			_usbDeviceAttachedSubscription.Disposable = Disposable.Empty;

			DroidAnalyticsClient.Instance.SetActivity(this);
			// Tablets are forced into portrait again on every resume.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}
			DroidLogService.Instance.Init();

			Window.SomeNotNull().MatchSome(w =>
			{
				// Requests insets again so the watchers receive fresh values after resuming.
				w.DecorView.RequestApplyInsets();
			});

			UiEvents.MainViewResume.Publish();


			_droidActivityKeyboardWatcher.OnResume();

			if (!_shouldCheckKindleAttachedOnResume)
			{
				return;
			}

			// Re-publishes the attach event with the vendor id of the Kindle that is currently
			// attached, if one is found.
			this.GetAttachedKindleDevice().MatchSome(device =>
			{
				UsbEvents.DeviceAttached.Publish(device.VendorId);
			});
		}

		protected override void OnStart()
		{
			// The inset watcher runs only between OnStart and OnStop.
			_droidActivityInsetWatcher.Start(this);
			base.OnStart();
		}

		protected override void OnStop()
		{
			_droidActivityInsetWatcher.Stop();
			base.OnStop();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing the SerialDisposable also ends any subscription left from OnPause.
				_usbDeviceAttachedSubscription.Dispose();
			}

			base.Dispose(disposing);
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			// Each extension call publishes its event only when its part of the configuration
			// changed.
			newConfig.PublishIfOrientationChanged();
			newConfig.PublishEventIfThemeChanged();
		}

		protected override void OnNewIntent(Intent intent)
		{
			this.LogDebug("OnNewIntent");
			base.OnNewIntent(intent);
			// Dispatches on the intent action; unknown actions are only logged.
			intent.SomeNotNull().MatchSome(i =>
			{
				switch (i.Action)
				{
					case Intent.ActionView:
						HandleActionView(intent);
						break;
					case "ralmetra.android.main.OPEN_APP_URL":
						HandleActionOpenInApp(intent);
						break;
					case "ralmetra.android.main.PUSH_TO_MAIN_SCREEN":
						HandlePushToMainScreen();
						break;
					default:
						this.LogDebug($"OnNewIntent: not supported intent action: {intent.Action}.");
						break;
				}
			});
		}

		private void HandlePushToMainScreen()
		{
			PushEvents.PushOccured.Publish();
			// PushOccured is published before the more specific main-screen event.
			PushEvents.PushToMainScreenOccured.Publish();
		}

		private void HandleActionView(Intent intent)
		{
			ExtractEpubImportPathFrom(intent).MatchSome(OpenEpubEventsHub.Publish);
		}

		/// <summary>
		/// Only ACTION_VIEW intents that carry data give a path. A direct path is tried first, then
		/// a temp copy; every other intent returns None.
		/// </summary>
		private Option<string> ExtractEpubImportPathFrom(Intent intent)
		{
			Option<string> pendingEpubImportPath = Option.None<string>();

			if (intent != null && intent.Action == Intent.ActionView && intent.Data != null)
			{
				pendingEpubImportPath = GetPathFromUri(intent.Data);

				if (!pendingEpubImportPath.HasValue)
				{
					pendingEpubImportPath = CreateTempFileFromUri(intent.Data);
				}

				Tag.LogDebug($"{nameof(ExtractEpubImportPathFrom)} pendingEpubImportPath=" + pendingEpubImportPath.ValueOr("none"));
			}

			return pendingEpubImportPath;
		}

		private static void HandleActionOpenInApp(Intent intent)
		{
			var catalogueUrl = ExtractCatalogueUrl(intent);

			// PushOccured is published before the URL reaches the open-URL hub.
			catalogueUrl.MatchSome(search =>
			{
				PushEvents.PushOccured.Publish();

				Ralmetra.Handlers.OpenAppUrlEventsHub.Hub.Publish(search);
			});
		}

		private static Option<string> ExtractCatalogueUrl(Intent intent)
		{
			// Returns None when the "AppUrlParam" extra is missing.
			return intent.GetStringExtra("AppUrlParam").SomeNotNull<string>();
		}

		public override void OnBackPressed()
		{
			// The popup layer handles back first; the callback runs the default back behaviour
			// when no popup takes the press.
			Popup.SendBackPressed(() => base.OnBackPressed());
		}


		/// <summary>
		/// Prism platform initializer that registers the Android-native dependencies through
		/// DroidContainerIniter and logs how long this takes.
		/// </summary>
		public class AndroidInitializer : IPlatformInitializer
		{
			private string Tag => this.GetType().ToString();

			public void RegisterTypes(IContainerRegistry containerRegistry)
			{
				Tag.LogDebug($"{nameof(RegisterTypes)} started");

				var stopwatch = Stopwatch.StartNew();

				DroidContainerIniter.InitContainer();
				this.LogDebug("Native dependencies registered");

				stopwatch.Stop();
				Tag.LogDebug($"{nameof(RegisterTypes)} finished in {stopwatch.ElapsedMilliseconds} ms");
			}
		}

		private void HandlePostNotificationPermission()
		{
			// The notification permission is requested only on Android 13 (Tiramisu) and later.
			if (Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu)
			{
				return;
			}

			IoCContainer.Instance.SomeNotNull().MatchSome(container =>
			{
				var appInfoStorage = container.Resolve<IAppInfoStorage>();

				// Skipped once the check is recorded, or when the app was updated.
				if (appInfoStorage.WasPostNotificationsPermissionChecked || appInfoStorage.IsAppUpdated())
				{
					return;
				}

				// The request runs only when the status is not Granted. When it is already granted
				// nothing is emitted, so the flag stays unset and the status is checked again on a
				// later launch.
				Permissions.CheckStatusAsync<PostNotificationsPermission>().ToObservable()
					.Where(status => status != PermissionStatus.Granted)
					.SelectMany(_ => Permissions.RequestAsync<PostNotificationsPermission>())
					.RunInUIObserveOnUI()
					.Subscribe(_ =>
						{
							appInfoStorage.SetWasPostNotificationsPermissionChecked();
						},
						ex =>
						{
							this.LogWarning($"{nameof(HandlePostNotificationPermission)} exception", ex);
						});
			});
		}
	}
}
