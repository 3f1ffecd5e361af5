/*
 * Shared Android constants: four distinct notification ids for download, sync, audio download and
 * playback, plus string key names.
 */
namespace Ralmetra.Droid
{
	public static class DroidConsts
	{
		public const int DownloadNotificationId = 4;
		public const int SyncNotificationId = 5;
		public const int AudioDownloadNotificationId = 6;
		public const int PlaybackNotificationId = 7;

		public const string AppUrlParam = "AppUrlParam";
		public const string PushAction = "PushAction";
		public const string WithEnterFromBottomAnimation = "WithEnterFromBottomAnimation";
	}
}
