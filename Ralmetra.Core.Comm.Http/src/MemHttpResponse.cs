using System;
using System.Runtime.InteropServices;

namespace Ralmetra.Core.Comm.Http
{
    /// <summary>
    /// An HTTP response served from memory to the native browser: the body is handed over as
    /// unmanaged memory (Content) with its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class MemHttpResponse
    {
        public int ContentLengthHeader;
        public IntPtr Content;

        /// <summary>
        /// The managed body, copied to Content before the response is passed on.
        /// </summary>
        public byte[] Content_array { get; set; }

        public override string ToString()
        {
            return "Content-Length: " + ContentLengthHeader;
        }
    }
}
