/*
 * Base for a TCP connection that exchanges protocol packets over a TcpClient, with reader and
 * writer streams supplied by subclasses, which also implement Serve. Incoming packets are parsed
 * through RequestFactory and ResponseFactory, and outgoing ones go through SendPacket. Errors are
 * sent as ErrorResponse packets before OnErrorSend is raised. Subclasses raise their own request
 * and response events by field name through reflection, and Disconnected marks the connection
 * closed before notifying OnClientDisconnected.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Ralmetra.Core.Comm.Events;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;

namespace Ralmetra.Core.Comm
{
	public abstract class AbstractConnection
	{
    public const Versions CURRENT_PROTOCOL_VERSION = Versions.VERSION_9_EXT_AUTH;

    protected TcpClient client;
    protected bool disconnect;
    protected bool auth;

		public event ClientDisconnectedHandler OnClientDisconnected;
    public event SendErrorHandler OnErrorSend;

    public virtual bool IsConnected
    {
      get
      {
        if (client == null) return false;
        return client.Connected;
      }
    }

    public bool IsAuthenticated
    {
      get { return auth; }
      set { this.auth = value; }
    }

    public EndPoint RemoteEndPoint
    {
      // Null whenever there is no client or it is not connected, so callers must check before use.
      get { return client != null && client.Connected ? client.Client.RemoteEndPoint : null; }
    }

    public EndPoint LocalEndPoint
    {
      get { return client != null && client.Connected ? client.Client.LocalEndPoint : null; }
    }

    public abstract void Serve();


    protected virtual void Disconnected()
    {
      // The flag is set before the event is raised, so handlers already see the connection as
      // disconnected.
      this.disconnect = true;

      if (OnClientDisconnected != null)
        OnClientDisconnected(this);
    }

    /// <summary>
    /// Looks up the private instance field called name on type t, which for a field-like event is
    /// its backing delegate, and calls each subscriber with a fresh ResponseEventArgs. A missing
    /// field or no subscribers does nothing. Calls go through MethodInfo.Invoke, so a handler's
    /// exception arrives wrapped in TargetInvocationException and the remaining handlers are not
    /// called.
    /// </summary>
    protected virtual void fireRespEvent(Type t, string name, Packet resp)
    {
      MulticastDelegate mDelegate = null;
      FieldInfo fi = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
      if (fi != null)
      {
        mDelegate = (MulticastDelegate)fi.GetValue(this);
      }

      if (mDelegate != null)
      {
        Delegate[] l = mDelegate.GetInvocationList();
        foreach (Delegate d in l)
        {
          d.Method.Invoke(d.Target, new object[] { new ResponseEventArgs(this, resp) });
        }
      }
    }

    protected virtual void fireReqEvent(Type t, String name, Packet req)
    {
      MulticastDelegate mDelegate = (MulticastDelegate)t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this);
      if (mDelegate != null)
      {
        Delegate[] l = mDelegate.GetInvocationList();
        foreach (Delegate d in l)
        {
          d.Method.Invoke(d.Target, new object[] { new RequestEventArgs(req, this) });
        }
      }
    }

    /// <summary>
    /// Raises OnClientDisconnected without setting the disconnect flag, unlike Disconnected.
    /// </summary>
    protected void fireClientDisconnectedEvent()
		{
			if (OnClientDisconnected != null)
			    OnClientDisconnected(this);
		}

    protected virtual Packet ReadResponse(BinaryReader reader)
    {
      // The request ID string comes first on the wire and must be read so the reader sits at the
      // start of the response body.
      String requestID = reader.ReadString();
      return ResponseFactory.ReadResponse(reader);
    }

    protected virtual Packet ReadRequest(BinaryReader reader)
    {
      Packet t = RequestFactory.ReadBinaryRequest(reader);

      return t;
    }

    protected virtual void SendPacket(Packet p, BinaryWriter writer)
    {
      // The packet writer is flushed and then the network stream, so nothing written here stays
      // buffered in the writer.
      p.ToStream(writer);
      writer.Flush();
      if (client != null)
        client.GetStream().Flush();
    }

    protected virtual void SendError(BinaryWriter writer, Int16 errMsg, int protoVer)
    {
      ErrorResponse errPack = new ErrorResponse();
      errPack.Type = errMsg;
      errPack.ProtocolVersion = protoVer;
      SendPacket(errPack, writer);

      // Raised only after the error packet has been written; if writing throws, no event fires.
      if (OnErrorSend != null)
        OnErrorSend(new ResponseEventArgs(this, errPack));
    }

    protected virtual void Connect()
    {
    }
  }
}
