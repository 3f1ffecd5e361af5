/*
 * Declares callback signatures for connection events: connect and disconnect handlers receive the
 * AbstractConnection, receive and send error handlers receive ResponseEventArgs.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;

namespace Ralmetra.Core.Comm.Events
{
    public delegate void ClientConnectedHandler(AbstractConnection ic);
    public delegate void ClientDisconnectedHandler(AbstractConnection ic);
    public delegate void RecvErrorHandler(ResponseEventArgs args);
    public delegate void SendErrorHandler(ResponseEventArgs args);
}
