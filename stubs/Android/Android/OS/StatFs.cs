// Stand-in for Mono.Android's Android.OS.StatFs: the sizes of the drive that holds a path.
using System.IO;

namespace Android.OS
{
	public partial class StatFs : Java.Lang.Object
	{
		readonly DriveInfo _drive;

		public StatFs(string path)
		{
			if (!Directory.Exists(path) && !File.Exists(path))
			{
				throw new Java.Lang.IllegalArgumentException("Invalid path: " + path);
			}

			_drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
		}

		public long BlockSizeLong => 4096;
		public long BlockCountLong => TotalBytes / BlockSizeLong;
		public long AvailableBlocksLong => AvailableBytes / BlockSizeLong;
		public long FreeBlocksLong => FreeBytes / BlockSizeLong;
		public long TotalBytes => _drive.TotalSize;
		public long AvailableBytes => _drive.AvailableFreeSpace;
		public long FreeBytes => _drive.TotalFreeSpace;
	}
}
