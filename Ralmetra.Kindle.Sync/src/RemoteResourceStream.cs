using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ralmetra.Kindle.Sync
{
    /// <summary>
    /// A file on the content server read as a stream of known length. Reading fetches the file over
    /// HTTP from the current position on (a range request past the start), so a download can be
    /// resumed by moving Position to the bytes already stored.
    /// </summary>
    internal sealed class RemoteResourceStream : Stream
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _url;
        private readonly long _length;
        private long _position;
        private HttpResponseMessage _response;
        private Stream _content;

        public RemoteResourceStream(string url, long length)
        {
            _url = url ?? throw new ArgumentNullException(nameof(url));
            _length = length;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => false;
        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set => Seek(value, SeekOrigin.Begin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_position >= _length)
            {
                return 0;
            }

            if (_content == null)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, _url);
                if (_position > 0)
                {
                    request.Headers.Range = new RangeHeaderValue(_position, null);
                }

                _response = Client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                _response.EnsureSuccessStatusCode();
                _content = _response.Content.ReadAsStream();
            }

            var read = _content.Read(buffer, offset, (int)Math.Min(count, _length - _position));
            _position += read;
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? _position + offset : _length + offset;
            if (target < 0 || target > _length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            if (target != _position)
            {
                CloseResponse();
                _position = target;
            }

            return _position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseResponse();
            }

            base.Dispose(disposing);
        }

        private void CloseResponse()
        {
            _content?.Dispose();
            _response?.Dispose();
            _content = null;
            _response = null;
        }
    }
}
