using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS.Storage;

namespace Ralmetra.Mobile.Kindle.Services
{
	/// <summary>
	/// Tells storage volumes apart when looking for the reader's: the phone's own storage is never
	/// the reader, a volume holding the app's external files folder is a card of the phone, and
	/// the reader names itself in the volume description.
	/// </summary>
	public static class StorageVolumeExtensions
	{
		public static bool IsNonKindleStorageVolume(this StorageVolume storageVolume) =>
			storageVolume.IsPrimary || string.IsNullOrEmpty(storageVolume.Uuid);

		public static bool HasExternalFilesDir(this StorageVolume storageVolume, Java.IO.File[] externalFilesDirs)
		{
			var volumePath = storageVolume.Directory?.AbsolutePath;
			if (string.IsNullOrEmpty(volumePath) || externalFilesDirs == null)
			{
				return false;
			}

			var volumePrefix = volumePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return externalFilesDirs
				.Where(dir => dir != null)
				.Any(dir => dir.AbsolutePath.StartsWith(volumePrefix, StringComparison.Ordinal));
		}

		public static bool IsKeywordPartOfDescription(this StorageVolume storageVolume, string keyword)
		{
			var description = storageVolume.GetDescription(Application.Context);
			return description != null && description.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
