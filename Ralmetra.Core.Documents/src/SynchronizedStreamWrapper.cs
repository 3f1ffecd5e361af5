using System;
using System.IO;

namespace Ralmetra.Core.Documents
{
	/// <summary>
	/// A read-only stream over an entry of an archive that is not safe for concurrent use: every
	/// call locks the archive's owner. The entry's stream is opened through the given factory on
	/// first use; seeking backwards opens it again and skips forward, so a forward-only entry
	/// stream can still be read at any position.
	/// </summary>
	public class SynchronizedStreamWrapper : Stream
	{
		private readonly Func<Stream> open;
		private readonly object sync;
		private Stream inner;
		private long position;

		public SynchronizedStreamWrapper (Func<Stream> open, object sync, string path)
		{
			this.open = open ?? throw new ArgumentNullException (nameof (open));
			this.sync = sync ?? throw new ArgumentNullException (nameof (sync));
			Path = path;
		}

		/// <summary>The entry's path in the archive.</summary>
		public string Path { get; }

		private Stream Inner => inner ??= open ();

		public override bool CanRead => true;
		public override bool CanSeek => true;
		public override bool CanWrite => false;

		public override long Length {
			get { lock (sync) return Inner.Length; }
		}

		public override long Position {
			get => position;
			set => Seek (value, SeekOrigin.Begin);
		}

		public override int Read (byte[] buffer, int offset, int count)
		{
			lock (sync) {
				int read = Inner.Read (buffer, offset, count);
				position += read;
				return read;
			}
		}

		public override long Seek (long offset, SeekOrigin origin)
		{
			lock (sync) {
				long target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : Inner.Length + offset;
				if (target < 0)
					throw new IOException ("seek before the start of " + Path);
				if (target < position) {
					inner.Dispose ();
					inner = null;
					position = 0;
				}
				var skip = new byte[4096];
				while (position < target) {
					int read = Inner.Read (skip, 0, (int)Math.Min (skip.Length, target - position));
					if (read == 0)
						break;
					position += read;
				}
				return position;
			}
		}

		public override void Flush ()
		{
		}

		public override void SetLength (long value) => throw new NotSupportedException ();

		public override void Write (byte[] buffer, int offset, int count) => throw new NotSupportedException ();

		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				lock (sync) {
					inner?.Dispose ();
					inner = null;
				}
			}
			base.Dispose (disposing);
		}
	}
}
