/*
 * Specializes ProtocolException with four constructors that forward their arguments to the
 * matching base constructors, adding no state of its own.
 */
using Newtonsoft.Json;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;

namespace Ralmetra.Core.Comm.Exceptions
{
    public class SecurityException : ProtocolException
    {
        public SecurityException() { }
        public SecurityException(string msg) : base(msg) { }
        public SecurityException(int err) : base(err) { }
        public SecurityException(Packet response, Packet request) : base(response, request) { }
    }
}
