// Stand-in for Mono.Android's Java.IO.FileDescriptor: an open end of a stream (a pipe's end or a file).
using System.IO;

namespace Java.IO
{
	public sealed partial class FileDescriptor : Java.Lang.Object
	{
		internal FileDescriptor(Stream stream) { Stream = stream; }

		internal Stream Stream { get; }

		public bool Valid() => Stream.CanRead || Stream.CanWrite;
	}
}
