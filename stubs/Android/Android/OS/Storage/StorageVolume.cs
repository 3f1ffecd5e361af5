// Stand-in for Mono.Android's Android.OS.Storage.StorageVolume: a storage volume that is a folder
// on this machine (the primary one under the app's data folder; others mounted by the host).
namespace Android.OS.Storage
{
	public sealed partial class StorageVolume : Java.Lang.Object, IParcelable
	{
		readonly string _description;

		internal StorageVolume(string uuid, string description, string folder, bool isPrimary)
		{
			Uuid = uuid;
			_description = description;
			Directory = new Java.IO.File(folder);
			IsPrimary = isPrimary;
		}

		/// <summary>Null for the primary volume, as Android's.</summary>
		public string Uuid { get; }
		public bool IsPrimary { get; }
		public bool IsRemovable => !IsPrimary;
		public bool IsEmulated => IsPrimary;
		public string State => Directory.IsDirectory ? Android.OS.Environment.MediaMounted : Android.OS.Environment.MediaRemoved;
		public Java.IO.File Directory { get; }

		public string GetDescription(Android.Content.Context context) => _description;
	}
}
