// Stand-in for Android's storage and USB services as a person at the phone drives them: a folder
// mounted as a removable storage volume (a reader's or a card's storage; the media broadcast goes
// out), and the user's answer to an app's request for permission to a USB device.
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS.Storage;

namespace AndroidHost
{
	public sealed partial class AndroidRuntime
	{
		/// <summary>Raised when the app asks the user for permission to a USB device.</summary>
		public event Action<UsbDevice> UsbPermissionRequested
		{
			add => UsbManager.PermissionRequested += value;
			remove => UsbManager.PermissionRequested -= value;
		}

		/// <summary>The user grants or refuses the app's pending requests for the device.</summary>
		public void AnswerUsbPermission(UsbDevice device, bool granted) => UsbManager.AnswerPermission(device, granted);

		/// <summary>
		/// The folder becomes a removable storage volume with the label (its uuid, as Android shows one,
		/// made from the folder's path, so the same folder gets the same uuid each time) and the
		/// MEDIA_MOUNTED broadcast goes out with it; gives the uuid.
		/// </summary>
		public string Mount(string folder, string label)
		{
			var path = Path.GetFullPath(folder).TrimEnd('/');
			if (!Directory.Exists(path))
				throw new DirectoryNotFoundException(path);
			var uuid = VolumeUuid(path);
			StorageManager.Mount(uuid, label, path);
			SendBroadcast(new Intent(Intent.ActionMediaMounted, Android.Net.Uri.Parse("file://" + path)));
			return uuid;
		}

		/// <summary>The folder's volume goes (MEDIA_UNMOUNTED); false when the folder is no mounted volume.</summary>
		public bool Unmount(string folder)
		{
			var path = Path.GetFullPath(folder).TrimEnd('/');
			if (StorageManager.AllVolumes.All(v => v.IsPrimary || v.Directory.Path != path))
				return false;
			StorageManager.Unmount(VolumeUuid(path));
			SendBroadcast(new Intent(Intent.ActionMediaUnmounted, Android.Net.Uri.Parse("file://" + path)));
			return true;
		}

		/// <summary>"XXXX-XXXX" from the path's FNV-1a hash.</summary>
		private static string VolumeUuid(string path)
		{
			var hash = 2166136261u;
			foreach (var c in path)
				hash = (hash ^ c) * 16777619u;
			return $"{hash >> 16:X4}-{hash & 0xFFFF:X4}";
		}
	}
}
