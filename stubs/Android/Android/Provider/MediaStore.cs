// Stand-in for Mono.Android's Android.Provider.MediaStore: the media provider's names.
namespace Android.Provider
{
	public sealed partial class MediaStore : Java.Lang.Object
	{
		public const string Authority = "media";

		public sealed partial class Files : Java.Lang.Object
		{
			public sealed partial class FileColumns : Java.Lang.Object
			{
				public const string Data = "_data";
				public const string DisplayName = "_display_name";
				public const string MimeType = "mime_type";
				public const string Size = "_size";
			}
		}
	}
}
