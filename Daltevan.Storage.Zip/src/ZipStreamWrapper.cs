/*
 * Wraps the stream of one ZippedFile entry, passing reads, seeks and position changes straight to
 * the inner stream while tracking how far writes have reached. Write is refused unless the wrapper
 * was built with allowWrite, and it records the highest position reached after each write.
 * SetLength and Dispose report the resulting length back to the file through UpdateRawLength, so
 * the entry's recorded length follows its data.
 */
namespace Daltevan.Storage.Zip
{
    using System;
    using System.IO;

    internal sealed class ZipStreamWrapper : Stream
    {
        private readonly ZippedFile file;
        private readonly Stream streamImplementation;
        private readonly bool allowWrite;
        /// <summary>
        /// -1 means nothing has been written yet, so on dispose Math.Max keeps the file's existing
        /// UncompressedLength.
        /// </summary>
        private long maxPosWritten = -1;

        public ZipStreamWrapper(ZippedFile file, Stream streamImplementation, bool allowWrite)
        {
            this.file = file;
            this.streamImplementation = streamImplementation;
            this.allowWrite = allowWrite;
        }

        protected override void Dispose(bool disposing)
        {
            if (this.allowWrite)
            {
                // Passes the larger of the written extent and the prior length, so overwriting
                // only the first 10 bytes of a 100-byte entry still passes 100.
                this.file.UpdateRawLength(Math.Max(this.maxPosWritten, this.file.UncompressedLength));
            }

            if (disposing)
            {
                // The inner stream is disposed only on explicit disposal, while the length update
                // above runs in both cases.
                this.streamImplementation.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void Flush()
        {
            this.streamImplementation.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.streamImplementation.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.streamImplementation.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.streamImplementation.SetLength(value);
            // The entry now ends at value, so neither an earlier write past it nor the old length
            // counts any more.
            this.maxPosWritten = value;
            this.file.UpdateRawLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!this.allowWrite)
            {
                throw new InvalidOperationException("stream is readonly");
            }

            this.streamImplementation.Write(buffer, offset, count);

            // Position is read after the write, so it marks the end of the bytes just written;
            // writing 20 bytes at position 50 records 70.
            this.maxPosWritten = Math.Max(this.maxPosWritten, this.Position);
        }

        public override bool CanRead
        {
            get { return this.streamImplementation.CanRead; }
        }

        public override bool CanSeek
        {
            get { return this.streamImplementation.CanSeek; }
        }

        public override bool CanWrite
        {
            // Reports false for a read-only wrapper even when the inner stream can write, matching
            // the exception in Write.
            get { return this.allowWrite && this.streamImplementation.CanWrite; }
        }

        public override long Length
        {
            get { return this.streamImplementation.Length; }
        }

        public override long Position
        {
            get { return this.streamImplementation.Position; }
            set { this.streamImplementation.Position = value; }
        }
    }
}
