namespace Ralmetra.Droid.Notifications
{
    /// <summary>
    /// Resources the app's notifications share.
    /// </summary>
    public static class NotificationSupport
    {
        /// <summary>
        /// The large icon of download notifications: the launcher icon on its background, as DownloadService shows it.
        /// </summary>
        public static int LargeIconImageResource => Resource.Mipmap.ic_launcher_with_background;
    }
}
