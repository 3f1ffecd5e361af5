// Stand-in for Mono.Android's Android.OS.Environment: storage states and the primary storage folder.
namespace Android.OS
{
	public partial class Environment : Java.Lang.Object
	{
		public const string MediaMounted = "mounted";
		public const string MediaRemoved = "removed";
		public const string MediaUnmounted = "unmounted";
		public const string DirectoryDownloads = "Download";
		public const string DirectoryDocuments = "Documents";
		public const string DirectoryMusic = "Music";

		public static string ExternalStorageState => MediaMounted;

		public static Java.IO.File ExternalStorageDirectory => Storage.StorageManager.Primary.Directory;

		public static Java.IO.File DataDirectory => new Java.IO.File(Android.App.Application.DataFolder);

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);

		static Storage.StorageVolume VolumeOf(Java.IO.File path)
		{
			foreach (var volume in Storage.StorageManager.AllVolumes)
			{
				var root = volume.Directory.AbsolutePath.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				if ((path.AbsolutePath + System.IO.Path.DirectorySeparatorChar).StartsWith(root, System.StringComparison.Ordinal))
				{
					return volume;
				}
			}

			throw new Java.Lang.IllegalArgumentException("Failed to find storage device at " + path);
		}

		public static string GetExternalStorageState(Java.IO.File path) => VolumeOf(path).State;
		public static bool InvokeIsExternalStorageEmulated(Java.IO.File path) => VolumeOf(path).IsEmulated;
		public static bool InvokeIsExternalStorageRemovable(Java.IO.File path) => VolumeOf(path).IsRemovable;
	}
}
