// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.MediaDescriptionCompat: what a
// browser lists for one media item (taken from the item's metadata).
namespace Android.Support.V4.Media
{
	public partial class MediaDescriptionCompat : Java.Lang.Object
	{
		internal MediaDescriptionCompat(string mediaId, string title, string subtitle, Android.Net.Uri iconUri)
		{
			MediaId = mediaId;
			Title = title;
			Subtitle = subtitle;
			IconUri = iconUri;
		}

		public string MediaId { get; }
		public string Title { get; }
		public string Subtitle { get; }
		public Android.Net.Uri IconUri { get; }
	}
}
