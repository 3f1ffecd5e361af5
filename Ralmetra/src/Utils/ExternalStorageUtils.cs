/*
 * Checks whether external storage is mounted, and when write access is needed, proves it by
 * creating and then deleting a probe file.
 */
using Android.OS;
using Java.IO;
using Environment = Android.OS.Environment;
using File = Java.IO.File;

namespace Ralmetra.Utils
{
	public static class ExternalStorageUtils
	{
		/// <summary>
		/// With writeable false, mounted and mounted read-only both count; with writeable true,
		/// only a mounted state that passes the probe does.
		/// </summary>
		public static bool ExternalStorageExists(bool writeable)
		{
			var state = Environment.ExternalStorageState;

			if (Environment.MediaMounted.Equals(state))
			{
				if (!writeable)
				{
					return true;
				}
				return IsExternalStorageWriteable();
			}

			return !writeable && Environment.MediaMountedReadOnly.Equals(state);
		}

		private static bool IsExternalStorageWriteable()
		{
			// The probe removes any leftover ".test" file first, so CreateNewFile can succeed; any
			// exception counts as not writeable.
			var dir = new File(Environment.ExternalStorageDirectory, ".test");

			try
			{
				if (dir.Exists())
				{
					dir.Delete();
				}

				if (dir.CreateNewFile())
				{
					dir.Delete();
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}
	}
}
