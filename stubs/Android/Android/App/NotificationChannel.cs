// Stand-in for Mono.Android's Android.App.NotificationChannel: a channel's settings as set.
namespace Android.App
{
	public partial class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		public string Id { get; }
		public string Name { get; set; }
		public NotificationImportance Importance { get; set; }
		public string Description { get; set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
		public string Group { get; set; }
		public bool ShouldVibrate { get; private set; }
		public bool ShouldShowLights { get; private set; }
		public bool CanShowBadge { get; private set; } = true;

		public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
		public void EnableLights(bool lights) => ShouldShowLights = lights;
		public void SetShowBadge(bool showBadge) => CanShowBadge = showBadge;
	}
}
