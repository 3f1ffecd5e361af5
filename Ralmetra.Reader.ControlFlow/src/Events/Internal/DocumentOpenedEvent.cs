using System;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Handlers;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.ControlFlow.Events.Internal
{
	/// <summary>
	/// Shared by both open and close events; ReqUrl is only filled when opening.
	/// </summary>
	public class DocumentOpenedEventArgs : EventArgs
	{
		public Reader.Db.Documents.VersionInfo DocumentVersion { get; set; }

		public string ReqUrl { get; set; }
		
		/// <summary>
		/// return description with the document file name
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Guards against a missing version so logging an argument never throws.
			return "DocumentOpenedEventArgs: filename=" + (DocumentVersion != null ? DocumentVersion.FileName : "NULL");
		}
	}

	/// <summary>
	/// Event showing that document has to be opened. 
	/// </summary>
	public class DocumentOpenedEvent : AbstractInternalEvent<DocumentOpenedEventArgs, DocumentResult>
	{
		/// <summary>
		/// Required for binary reader. Won't be used.
		/// </summary>
		[System.Obsolete("Only for reflection purposes", true)]
		public DocumentOpenedEvent()
			: base()
		{


		}

		/// <summary>
		/// url is kept as ReqUrl alongside the version; neither is checked for null here.
		/// </summary>
		public DocumentOpenedEvent(IEventProvider sender, VersionInfo opened, string url)
			: base()
		{
			Sender = sender;
			Argument = new DocumentOpenedEventArgs() { DocumentVersion = opened, ReqUrl = url };

		}

		public override EventType Type
		{
			get { return EventType.Documents; }
		}
	}
}
