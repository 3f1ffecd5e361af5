/*
 * Wraps an Ionic ZipFile opened from a path, a stream or an existing instance, and opens inner
 * entries by name. An unknown name gives null rather than an exception.
 */
using System.IO;
using Ionic.Zip;

namespace Ralmetra.Core.Documents
{
	public class ZipContainer
	{
		public ZipFile ZipFile{get; private set;}

		public ZipContainer (string path)
		{
			this.ZipFile = new ZipFile (path);
		}

		public ZipContainer(ZipFile zip) {
			this.ZipFile = zip;
		}

		public ZipContainer(Stream s) {
			// The entries keep the order of the archive as read.
			this.ZipFile = ZipFile.Read (s);
		}

		public Stream OpenInnerFile (string path)
		{
			var entry = this.ZipFile [path];
			if (entry == null)
				return null;
			// The wrapper receives a factory for the entry reader along with this container and
			// the path.
			return new SynchronizedStreamWrapper (() => entry.OpenReader (), this, path);
		}
	}
}
