// Stand-in for Mono.Android's Java.IO.FileOutputStream: writes a file (created or truncated).
namespace Java.IO
{
	public partial class FileOutputStream : OutputStream
	{
		public FileOutputStream(string name) : base(System.IO.File.Create(name)) { }
		public FileOutputStream(File file) : base(System.IO.File.Create(file.Path)) { }
		public FileOutputStream(FileDescriptor fdObj) : base(fdObj.Stream) { }
	}
}
