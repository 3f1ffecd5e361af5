// Stand-in for Mono.Android's Java.IO.FileInputStream: reads a file or an open descriptor.
using System.IO;

namespace Java.IO
{
	public partial class FileInputStream : InputStream
	{
		public FileInputStream(string name) : base(System.IO.File.OpenRead(name)) { }
		public FileInputStream(File file) : base(System.IO.File.OpenRead(file.Path)) { }
		public FileInputStream(FileDescriptor fdObj) : base(fdObj.Stream) { }
	}
}
