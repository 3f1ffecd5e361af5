/*
 * Event argument carrying one public, mutable Command string that stays null until a caller
 * assigns it.
 */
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
	public class UserCommandArgs : EventArgs
	{
		public string Command;
	}
}
