using System;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
	/// <summary>
	/// Handler of document closed event
	/// </summary>
	class DocumentCloseEventHandler : AbstractInternalHandler<DocumentClosedEvent, DocumentResult>
	{

		/// <summary>
		/// Pending attribute changes are saved before the current version is cleared; clearing
		/// first would lose them.
		/// </summary>
		protected internal override DocumentResult doHandle(DocumentClosedEvent ev, ApplicationState state)
		{
			if (ev == null)
			{
				return null;
			}
			//save outstanding updates of doc object attributes (must be done before version is closed)
			if (null != state.CurrentDocumentVersion)
			{
				state.CurrentDocumentVersion.save();
			}
			else
			{
				Log.Warning(this, "current doc is NULL");
			}
			// Cleared even when it was already null, so a close always leaves no current document.
			state.CurrentDocumentVersion = null;
			// The result depends on the version carried by the event, not on the state's current
			// document.
			return this.updateAppState(ev, state);
		}

		public override bool handlesType(EventType type)
		{
			return type == EventType.Documents;
		}

		/// <summary>
		/// Function updating application state:
		/// If event is specyfying no version, then it returns a failed result.
		/// Otherwise:
		///		- it just closes file if category is file
		///		- or closes installation if cateogry is application
		///		- in other cases it just retunrs.
		///
		/// </summary>
		private DocumentResult updateAppState(DocumentClosedEvent ev, ApplicationState state)
		{
			try
			{
				// ev.Argument must not be null; if it is, the exception is returned as a Failed
				// result.
				VersionInfo ver = ev.Argument.DocumentVersion;
				if (ver != null)
				{
					// Epub and paper both hold an open Epub, so both close the same way.
					if (ver.DocumentCategory.IsEpub || ver.DocumentCategory.IsPaper)
					{
						closeEpubFile(state);
					}
					else if (ver.DocumentCategory.IsApplication)
					{
						closeApplication(state);
					}
					// Other categories still return Continue with nothing closed.
					return new DocumentResult() { Status = EventResultStatus.Continue, Result = ver };
				}
				else
				{
					return new DocumentResult() { Result = null, Status = EventResultStatus.Failed };
				}
			}
			catch (Exception exp)
			{
				return new DocumentResult() { Result = exp, Status = EventResultStatus.Failed };
			}
		}

		/// <summary>
		/// Function sets all the variables associated with Epub file, which is being closed.
		/// </summary>
		/// <param name="state"></param>
		private void closeEpubFile(ApplicationState state)
		{
			// The name is cleared even when no Epub object is open.
			state.CurrentEpubName = null;
			if (state.CurrentEpub != null)
			{
				// Disposed before the reference is dropped so the file is released.
				state.CurrentEpub.Dispose();
				state.CurrentEpub = null;

			}
		}

		private void closeApplication(ApplicationState state)
		{
			state.CurrentAppName = null;
		}
	}
}
