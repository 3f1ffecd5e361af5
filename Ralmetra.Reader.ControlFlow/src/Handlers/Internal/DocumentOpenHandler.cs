/*
 * Handles document-open events by recording the opened document in the shared ApplicationState and
 * switching screens. doHandle passes straight to updateAppState, which branches on the version's
 * category. ePub and paper documents set CurrentEpubName and go to the EPUB or PAPER screen,
 * applications set CurrentAppName and go to APPLICATION, and any other category throws.
 * CurrentDocumentVersion is assigned only after the screen change returns, so a thrown transition
 * leaves the previous version recorded.
 */
using System;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.ControlFlow.Events;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.ControlFlow.Handlers.Internal
{
	/// <summary>
	/// Handler of document opened event
	/// </summary>
	class DocumentOpenHandler : AbstractInternalHandler<DocumentOpenedEvent, DocumentResult>
	{
		protected internal override DocumentResult doHandle(DocumentOpenedEvent docEv, ApplicationState state)
		{
			return updateAppState(docEv, state);
		}

		public override bool handlesType(EventType type)
		{
			return type == EventType.Documents;
		}

		/// <summary>
		/// Function updating application state: It updates Epub, database and configuration
		/// informations, according to the type of file, which is being opened now.
		/// </summary>
		private DocumentResult updateAppState(DocumentOpenedEvent ev, ApplicationState state)
		{
			VersionInfo ver = ev.Argument.DocumentVersion;
			Log.Verbose(this, "[updateAppState] opening document {0}. category={1}", ver.FileName, ver.DocumentCategory.Name);
			if (ver.DocumentCategory.IsEpub || ver.DocumentCategory.IsPaper)
			{
				this.checkEpubFile(ver, state, ev);

			}
			else if (ver.DocumentCategory.IsApplication)
			{
				this.checkApplication(ver, state, ev);
			}
			else
			{
				throw new Exception("Unknown document category: " + ver.DocumentCategory.Id);
			}

			state.CurrentDocumentVersion = ver;
			return new DocumentResult() { Status = EventResultStatus.Continue, Result = ver };
		}

		private void checkEpubFile(VersionInfo ver, ApplicationState state, DocumentOpenedEvent ev)
		{
			try
			{
				// Content flagged as ePub takes its name from Docs.getEpubFileName; otherwise the
				// filename of the first content item by order is used.
				if (ver.ContentType.HasFlag(ContentType.ePub))
				{
					state.CurrentEpubName = Docs.getEpubFileName(ver);
				}
				else
				{
					ContentInfo content = ver.GetContentByOrder(0);
					state.CurrentEpubName = content.Filename;
				}
			}
			catch (MultipleEpubsException exp)
			{

				// When several ePubs are reported, the first name is kept and opening continues
				// with the screen change.
				Log.Warning(this, "{0} epubs in document {1}, selecting first", exp.EpubNames.Length, ver.DocumentName);
				state.CurrentEpubName = exp.EpubNames[0];
			}

			try
			{
				if (ver.DocumentCategory.IsEpub)
				{
					state.goToScreen(ApplicationScreen.EPUB);
				}
				else
				{
					state.goToScreen(ApplicationScreen.PAPER);
				}
			}
			catch
			{
				// Clears the name before rethrowing, so a rejected screen change does not leave an
				// ePub name set for a document that was never shown.
				state.CurrentEpubName = null;
				throw;
			}
		}

		private void checkApplication(VersionInfo ver, ApplicationState state, DocumentOpenedEvent ev)
		{

			state.CurrentAppName = ver.DocumentName;
			state.goToScreen(ApplicationScreen.APPLICATION);
		}
	}
}
