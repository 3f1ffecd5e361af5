/*
 * Runs data synchronisation as a started service. The static Sync and RefreshUnlimited helpers
 * start it only when the app is activated, and each start is handled on a background task.
 * Unforced starts are skipped while the read activity is active, or when neither the read nor tabs
 * activity is active and the last completed sync is under two hours old. A running task posts a
 * foreground notification, may first update audiobook info, then either refreshes unlimited
 * content or runs a full sync through SyncManager with event handlers attached for its duration. A
 * task counter lets the last finishing task stop the service.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Ralmetra.Android.AudioPlayer;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.UI;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Events;
using SecurityException = Ralmetra.Core.Comm.Exceptions.SecurityException;

namespace Ralmetra.Services
{
	[Service(Name = "ralmetra.services.SyncService")]
	public class SyncService : global::Android.App.Service
	{
		public const string SyncErrorAction = "sync_error";

		/// <summary>
		/// Static; set when SyncManager reports SyncDone during a DoSync and read through LastSync
		/// by the two-hour throttle. It is MinValue until then, so the first unforced start is not
		/// throttled.
		/// </summary>
		private static DateTime _lastSyncDate = DateTime.MinValue;
		/// <summary>
		/// False until the first DoSync in this process, so ShouldUpdateAll returns true once
		/// without checking the last sync time.
		/// </summary>
		private static bool _wasSyncedOnStartUp = false;

		public static DateTime LastSync => _lastSyncDate;

		private const string ForceExtra = "force";

		private const string OnlyUnlimitedExtra = "only_unlimited";

		public const string SyncErrorMessageExtra = "sync_error_msg";

		private static string Tag => typeof(SyncService).ToString();

		public const string ShowDialogExtra = "show_dialog";
		public const string ShowAppUpdateRequiredDialogExtra = "show_update_required_dialog";

		private static ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

		private static ILocalize Localize => IoCContainer.Instance.Resolve<ILocalize>();

		private static INotificationHelper NotificationHelper => IoCContainer.Instance.Resolve<INotificationHelper>();

		private static INotificationIdProvider NotificationIdProvider => IoCContainer.Instance.Resolve<INotificationIdProvider>();

		private static int NotificationId => NotificationIdProvider.SyncNotification;

		private readonly object _tasksLock = new object();
		private int _runningTasks;
		private int _lastStartId;

		/// <summary>
		/// Does nothing when not activated; once started, the service may still skip the sync.
		/// </summary>
		public static void Sync(Context context, bool force = false)
		{
			var isActivated = global::Ralmetra.Reader.Db.Config.Instance.IsActivated;
			LogService.LogEvent(Tag, $"Sync started force={force} isActivated={isActivated}");

			if (!isActivated)
			{
				return;
			}

			var intent = new Intent(context, typeof(SyncService));
			intent.PutExtra(ForceExtra, force);

			context.StartService(intent);
		}

		public static void RefreshUnlimited(Context context)
		{
			var isActivated = global::Ralmetra.Reader.Db.Config.Instance.IsActivated;
			LogService.LogEvent(Tag, $"RefreshUnlimited started isActivated={isActivated}");

			if (!isActivated)
			{
				return;
			}

			var intent = new Intent(context, typeof(SyncService));
			intent.PutExtra(OnlyUnlimitedExtra, true);

			context.StartService(intent);
		}

		public SyncService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public SyncService()
		{

		}

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		/// <summary>
		/// Counting before the task is queued keeps a quickly finishing task from stopping the
		/// service while this start is pending.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (_tasksLock)
			{
				_runningTasks++;
				_lastStartId = startId;
			}
			HandleIntent(intent);
			return StartCommandResult.RedeliverIntent;
		}

		private void HandleIntent(Intent intent)
		{
			Task.Factory.StartNew(() =>
			{
				try
				{
					bool force = intent.GetBooleanExtra(ForceExtra, false);
					bool onlyUnlimited = intent.GetBooleanExtra(OnlyUnlimitedExtra, false);

					LogService.LogEvent(Tag, $"HandleIntent force={force} onlyUnlimited={onlyUnlimited}");

					var appContext = ApplicationContext as RalmetraApplication;
					// Early returns still pass through the finally, so the start is counted down
					// without the service going foreground.
					if (!force && appContext.IsReadActivityActive)
					{
						return;
					}

					if (!force && !appContext.IsReadActivityActive && !appContext.IsTabsActivityActive)
					{
						// Example: a last SyncDone 90 minutes ago gives 1.5 hours, under 2, so
						// this start ends without syncing.
						if ((DateTime.Now - LastSync).TotalHours < 2)
						{
							return;
						}
					}

					var builder = NotificationHelper.CreateGeneralNotificationBuilder();
					builder.SetContentTitle(StringResources.NotificationTitleSynchronizingData);
					builder.SetProgress(0, 0, true);
					builder.SetAutoCancel(false);

					if (!DeviceHardwareUtils.IsInkBookExplore && !DeviceHardwareUtils.IsInkBookCalypso)
						builder.SetPriority((int) NotificationPriority.Min);

					var notification = builder.Build();

					StartForeground(NotificationId, notification);

					if (!Config.Instance.WasUpdateToAudiobooksFinished)
					{
						try
						{
							SyncManager.Instance.UpdateAudiobooksInfo();
						}
						catch (Exception e)
						{
							LogService.Report(e, "Log", "UpdateAudiobooksInfo");
						}
					}

					// The unlimited-only request wins over force; otherwise force bypasses
					// ShouldUpdateAll.
					if (onlyUnlimited)
					{
						DoRefreshUnlimited();
					}
					else if (ShouldUpdateAll() || force)
					{
						DoSync(force);
						// DoSync catches its own exceptions, so this is set even when updateAll
						// threw.
						_wasSyncedOnStartUp = true;
					}
				}
				catch (Exception e)
				{
					LogService.Debug(Tag, $"HandleIntent exception: {e}");
					LogService.BlackBox(e, "");
				}
				finally
				{
					lock (_tasksLock)
					{
						if (--_runningTasks == 0)
						{
							StopForeground(true);
							StopSelf(_lastStartId);
						}
					}
					LogService.LogEvent(Tag, $"HandleIntent finished");
				}
			});
		}

		/// <summary>
		/// Config.LastSync is separate from _lastSyncDate. Example: a LastSync at 10:00 gives false
		/// at 10:04 and true at 10:06, since 10:05 is then earlier than now.
		/// </summary>
		private bool ShouldUpdateAll()
		{
			if (!global::Ralmetra.Reader.Db.Config.DatabaseFileExists || !global::Ralmetra.Reader.Db.Config.Instance.IsActivated)
			{
				return false;
			}

			if (!global::Ralmetra.Reader.Db.Config.Instance.SyncSettings.SyncAuto)
			{
				return false;
			}

			if (!_wasSyncedOnStartUp)
			{
				return true;
			}

			if (global::Ralmetra.Reader.Db.Config.Instance.LastSync.HasValue)
			{
				return global::Ralmetra.Reader.Db.Config.Instance.LastSync.Value.AddMinutes(5) < DateTime.Now;
			}
			return true;
		}

		private void DoSync(bool force)
		{
			LogService.LogEvent(Tag, $"DoSync started force={force}");
			try
			{
				// updateAll runs within this call, so these handlers see this sync's events;
				// failure broadcasts are wired up only for forced syncs.
				SyncManager.Instance.OnStateChanged += SyncManagerStateChanged;
				if (force)
				{
					SyncManager.Instance.OnFailure += SyncManagerOnFailure;
				}
				SyncManager.Instance.updateAll();
			}
			catch (Exception e)
			{
				LogService.LogEvent(Tag, $"DoSync exception: {e}");
			}
			finally
			{
				// Detached in the finally so the singleton does not keep accumulating handlers
				// across syncs.
				SyncManager.Instance.OnStateChanged -= SyncManagerStateChanged;
				if (force)
				{
					SyncManager.Instance.OnFailure -= SyncManagerOnFailure;
				}
				LogService.LogEvent(Tag, $"DoSync finished");
			}
		}

		/// <summary>
		/// Checks run in order. A WebException gets the generic sync error text, and an inner
		/// SecurityException with code 133 asks for a dialog with the change-password tip. A
		/// ProtocolException with code 519 sets only the update-required flag with no message, and
		/// anything else sends its localized message.
		/// </summary>
		private void SyncManagerOnFailure(Exception e)
		{
			if (e == null)
			{
				return;
			}

			var intent = new Intent(SyncErrorAction);

			if (e is WebException)
			{
				intent.PutExtra(SyncErrorMessageExtra, StringResources.ErrorDuringSync);
			}
			else if (e.InnerException != null && e.InnerException is SecurityException && ((SecurityException)e.InnerException).ErrorCode == 133)
			{
				intent.PutExtra(ShowDialogExtra, true);
				var msg = $"{Localize.GetExceptionMessage(e)} {StringResources.ChangePasswordTip}";
				intent.PutExtra(SyncErrorMessageExtra, msg);
			}
			else if (e is ProtocolException protocolException && protocolException.ErrorCode == 519)
			{
				intent.PutExtra(ShowAppUpdateRequiredDialogExtra, true);
			}
			else
			{
				var msg = Localize.GetExceptionMessage(e);
				intent.PutExtra(SyncErrorMessageExtra, msg);
			}

			ApplicationContext.SendBroadcast(intent);
		}

		private void DoRefreshUnlimited()
		{
			try
			{
				SyncManager.Instance.RefreshUnlimited();
			}
			catch (Exception e)
			{
				LogService.LogEvent(Tag, $"DoRefreshUnlimited exception: {e}");
			}
		}

		private void SyncManagerStateChanged(SyncStateEventArgs e)
		{
			var state = e.currentState;


			switch (state)
			{
				case Ralmetra.Core.Comm.SyncState.SyncDone:

					_lastSyncDate = DateTime.Now;
					break;

			}
		}
	}
}
