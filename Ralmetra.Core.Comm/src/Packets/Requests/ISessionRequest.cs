/*
 * Lets a request expose its session identifier as a read-only string.
 */
using System;

namespace Ralmetra.Core.Comm.Packets.Requests
{
    public interface ISessionRequest
    {
        String SessionId { get; }
    }
}
