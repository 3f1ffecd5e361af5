// Stand-in for Mono.Android's Android.OS.ParcelFileDescriptor: an open file handed across.
using System.IO;

namespace Android.OS
{
	public partial class ParcelFileDescriptor : Java.Lang.Object
	{
		ParcelFileDescriptor(string path, ParcelFileMode mode)
		{
			FilePath = path;
			Mode = mode;
		}

		internal string FilePath { get; }
		internal ParcelFileMode Mode { get; }

		public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
		{
			if (!mode.HasFlag(ParcelFileMode.Create) && !file.Exists())
			{
				throw new Java.IO.FileNotFoundException(file.Path + ": open failed: ENOENT (No such file or directory)");
			}

			return new ParcelFileDescriptor(file.AbsolutePath, mode);
		}

		public long StatSize => File.Exists(FilePath) ? new FileInfo(FilePath).Length : -1;

		/// <summary>A stream over the file in the descriptor's mode.</summary>
		internal Stream OpenStream()
			=> Mode.HasFlag(ParcelFileMode.WriteOnly) || Mode.HasFlag(ParcelFileMode.ReadWrite)
				? new FileStream(FilePath, Mode.HasFlag(ParcelFileMode.Append) ? FileMode.Append : FileMode.OpenOrCreate, FileAccess.ReadWrite)
				: File.OpenRead(FilePath);

		public void Close() { }
	}
}
