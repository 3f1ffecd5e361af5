using System.Data.Common;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Enums;
using System.Net.Sockets;

namespace Ralmetra.Core.Comm.Events
{
	/// <summary>
	/// Class used to hold reference to protocol and request. used for notifying handlers about request events.
	/// </summary>
	public class RequestEventArgs
	{

/// <summary>
/// Connection that produced the event; both fields are set once in the constructor and exposed
/// read-only.
/// </summary>
private AbstractConnection src;
private Ralmetra.Core.Comm.Packets.Packet req;

public AbstractConnection Source { get {return src;} }
public Ralmetra.Core.Comm.Packets.Packet Req { get { return req; } }


/// <summary>
/// The debugger skips this constructor when stepping.
/// </summary>
[System.Diagnostics.DebuggerStepThrough]
public RequestEventArgs(Ralmetra.Core.Comm.Packets.Packet r, AbstractConnection ic)
		{ req = r;src = ic;}
	}

	/// <summary>
	/// Class used to hold reference to protocol and response. used for notifying
	/// handlers about response events.
	/// </summary>
	public class ResponseEventArgs
	{
		/// <summary>
		/// Reader is settable unlike Source and Resp, so a handler may replace the stream used for
		/// reading any data that follows the response.
		/// </summary>
		private AbstractConnection src;
		private Ralmetra.Core.Comm.Packets.Packet resp;
		private BinaryReader reader;

		public AbstractConnection Source { get {return src;} }
		public Ralmetra.Core.Comm.Packets.Packet Resp { get {return resp;} }
                		        /// <summary>
        /// odczyt z InputStreama resp
        /// </summary>
		public BinaryReader Reader { get { return reader; } set { reader = value; } }
		/// <summary>
		/// stwórz nowy response w odpowiedzi do żadania
		/// </summary>
		/// <param name="ac">połączenie - źródło odpowiedzi</param>
		/// <param name="resp">pakiet - nadesłana odpowiedź</param>
		/// <param name="reader">BinaryReader - żródło dodatkowych danych + odpowiedź</param>
		public ResponseEventArgs(AbstractConnection ac,Ralmetra.Core.Comm.Packets.Packet resp,BinaryReader reader = null)
		{
			src = ac;
			this.resp = resp;
			Reader=reader;
		}
	}
}
