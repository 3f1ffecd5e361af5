// Stand-in for Mono.Android's Java.IO.InputStream: reads from a .NET stream.
using System.IO;

namespace Java.IO
{
	public partial class InputStream : Java.Lang.Object, System.IDisposable
	{
		internal InputStream(Stream stream) { BaseStream = stream; }

		internal Stream BaseStream { get; }

		/// <summary>Reads up to len bytes; -1 at the end of the stream (as Java's).</summary>
		public virtual int Read(byte[] b, int off, int len)
		{
			var count = BaseStream.Read(b, off, len);
			return count == 0 && len > 0 ? -1 : count;
		}

		public virtual int Read() => BaseStream.ReadByte();

		public virtual void Close() => BaseStream.Dispose();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				BaseStream.Dispose();
			}
		}
	}
}
