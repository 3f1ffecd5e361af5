// Stand-in for Mono.Android's Android.App.Service members beyond create/destroy: start commands
// (the host stand-in calls OnStartCommand for each StartService), the foreground state with its
// notification (posted to the NotificationManager as Android does) and StopSelf (the host then
// destroys the service).
using System;
using Android.Content;

namespace Android.App
{
	public abstract partial class Service
	{
		/// <summary>Raised on StopSelf for the host stand-in, which destroys the service.</summary>
		internal static event Action<Service> StopSelfRequested;

		public const int StopForegroundRemove = 1;
		public const int StopForegroundDetach = 2;

		internal bool IsForeground { get; private set; }
		internal int ForegroundNotificationId { get; private set; }
		internal bool IsStopRequested { get; private set; }

		public override Context ApplicationContext => Application.Context ?? this;

		public Application Application => Application.Context as Application;

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
			=> StartCommandResult.Sticky;

		public virtual void OnTaskRemoved(Intent rootIntent) { }

		public virtual bool OnUnbind(Intent intent) => false;

		public void StartForeground(int id, Notification notification)
		{
			if (notification == null)
			{
				throw new Java.Lang.IllegalArgumentException("null notification");
			}

			IsForeground = true;
			ForegroundNotificationId = id;
			((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
		}

		public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService foregroundServiceType)
			=> StartForeground(id, notification);

		public void StopForeground(bool removeNotification)
			=> StopForeground(removeNotification ? StopForegroundFlags.Remove : StopForegroundFlags.Detach);

		public void StopForeground(StopForegroundFlags flags)
		{
			if (IsForeground && flags.HasFlag(StopForegroundFlags.Remove))
			{
				((NotificationManager)GetSystemService(NotificationService)).Cancel(ForegroundNotificationId);
			}

			IsForeground = false;
		}

		public void StopSelf()
		{
			IsStopRequested = true;
			StopSelfRequested?.Invoke(this);
		}

		public void StopSelf(int startId) => StopSelf();

		public bool StopSelfResult(int startId)
		{
			StopSelf();
			return true;
		}
	}
}
