/*
 * Exception whose message names the runtime type of the packet that failed to send, or a fixed
 * placeholder when the option is empty.
 */
using System;
using Ralmetra.Core.Comm.Packets;
using Optional;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class ProtocolCommunicationException : Exception
    {
        public ProtocolCommunicationException(Option<Packet> packet) : base(
            $"Error while sending request {packet.Map(p => p.GetType().ToString()).ValueOr("missing packet data")}"
        )
        {
        }
    }
}
