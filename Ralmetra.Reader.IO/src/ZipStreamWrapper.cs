using System;
using System.IO;
using Ionic.Zip;

namespace Ralmetra.Reader.IO
{
	/// <summary>
	/// The stream of one entry of a zip file, read through: it tells which entry it reads, and
	/// disposing it also disposes the zip file it came from (unless DisposeZipFile is off).
	/// </summary>
	public class ZipStreamWrapper : Stream
	{
		private readonly Stream inner;
		private readonly ZipFile zipFile;

		internal ZipStreamWrapper(Stream inner, ZipEntry entry, ZipFile zipFile)
		{
			this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
			Entry = entry;
			this.zipFile = zipFile;
			DisposeZipFile = zipFile != null;
		}

		public ZipEntry Entry { get; }

		public virtual bool DisposeZipFile { get; set; }

		public override bool CanRead => inner.CanRead;

		public override bool CanSeek => inner.CanSeek;

		public override bool CanWrite => false;

		public override long Length => inner.Length;

		public override long Position
		{
			get => inner.Position;
			set => inner.Position = value;
		}

		public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);

		public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);

		public override void Flush() => inner.Flush();

		public override void SetLength(long value) => throw new NotSupportedException();

		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
				if (DisposeZipFile)
				{
					zipFile?.Dispose();
				}
			}

			base.Dispose(disposing);
		}
	}
}
