// Stand-in for Mono.Android's Java.IO.OutputStream: writes to a .NET stream.
using System.IO;

namespace Java.IO
{
	public partial class OutputStream : Java.Lang.Object, System.IDisposable
	{
		internal OutputStream(Stream stream) { BaseStream = stream; }

		internal Stream BaseStream { get; }

		public virtual void Write(byte[] b) => BaseStream.Write(b, 0, b.Length);
		public virtual void Write(byte[] b, int off, int len) => BaseStream.Write(b, off, len);
		public virtual void Write(int b) => BaseStream.WriteByte((byte)b);
		public virtual void Flush() => BaseStream.Flush();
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
