// Stand-in for Mono.Android's Android.OS.Storage.StorageManager: the primary volume (a folder under
// the app's data folder) and the volumes the host mounts (a folder each, e.g. a reader plugged in).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.OS.Storage
{
	public partial class StorageManager : Java.Lang.Object
	{
		static readonly List<StorageVolume> Mounted = new List<StorageVolume>();

		internal static StorageVolume Primary
		{
			get
			{
				var folder = Path.Combine(Android.App.Application.DataFolder, "storage", "emulated");
				System.IO.Directory.CreateDirectory(folder);
				return new StorageVolume(null, "Internal shared storage", folder, true);
			}
		}

		/// <summary>The host mounts a folder as a removable volume (uuid as Android shows it, e.g. "1949-4B2A").</summary>
		internal static void Mount(string uuid, string description, string folder)
		{
			lock (Mounted)
			{
				Mounted.RemoveAll(volume => volume.Uuid == uuid);
				Mounted.Add(new StorageVolume(uuid, description, folder, false));
			}
		}

		internal static void Unmount(string uuid)
		{
			lock (Mounted)
			{
				Mounted.RemoveAll(volume => volume.Uuid == uuid);
			}
		}

		internal static IList<StorageVolume> AllVolumes
		{
			get
			{
				lock (Mounted)
				{
					return new[] { Primary }.Concat(Mounted).ToList();
				}
			}
		}

		public IList<StorageVolume> StorageVolumes => AllVolumes;

		public StorageVolume PrimaryStorageVolume => Primary;
	}
}
