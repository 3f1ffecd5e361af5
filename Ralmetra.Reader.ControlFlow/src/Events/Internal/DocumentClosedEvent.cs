/*
 * Defines the internal Documents-type event for a closed document version. It reuses
 * DocumentOpenedEventArgs as its argument and fills in only DocumentVersion. StartAutoSync has a
 * public setter, so a handler may change it after construction.
 */
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Concurrent;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Handlers;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.ControlFlow.Events.Internal
{

	/// <summary>
	/// Event showing that Document is closed
	/// </summary>
	public class DocumentClosedEvent : AbstractInternalEvent<DocumentOpenedEventArgs>
	{
		/// <summary>
		/// Required for binary reader. Won't be used.
		/// </summary>
		[System.Obsolete("Only for reflection purposes", true)]
		public DocumentClosedEvent()
			: base()
		{


		}

		/// <summary>
		/// Left false by the reflection-only constructor; only the two-argument constructor sets it
		/// to true.
		/// </summary>
		public bool StartAutoSync { get; set; }

		public DocumentClosedEvent(IEventProvider sender, VersionInfo closed)
			: base()
		{
			Sender = sender;
			// ReqUrl is not assigned here, so it stays null for close events.
			Argument = new DocumentOpenedEventArgs() { DocumentVersion = closed };
            StartAutoSync = true;

		}

		public override EventType Type
		{
			get { return EventType.Documents; }
		}
	}
}
