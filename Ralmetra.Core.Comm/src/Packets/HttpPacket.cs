/*
 * Packet read from a header stream that also carries a Headers collection, which is set separately
 * and not read from the stream.
 */
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using Ralmetra.Core.Comm.Exceptions;
using System.Collections.Specialized;

namespace Ralmetra.Core.Comm.Packets
{
    public class HttpPacket : Packet
    {
        public HttpPacket(BinaryReader r) : base(r) { }

        public NameValueCollection Headers { get; set; }
    }
}
