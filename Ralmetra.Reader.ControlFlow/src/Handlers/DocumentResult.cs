/*
 * Result of a document handler: a status, the handled version or a caught exception in Result, and
 * chained events, all settable only inside this assembly.
 */
using System;
using Ralmetra.Reader.ControlFlow.Events;

namespace Ralmetra.Reader.ControlFlow.Handlers
{
	/// <summary>
	/// Result of handling a document event
	/// </summary>
	public class DocumentResult : AEventResult
	{
		public EventResultStatus Status { get; internal set; }

		public object Result { get; internal set; }

		public IApplicationEvent[] ChainedEvents { get; internal set; }

		public override string ToString()
		{
			return String.Format("DocumentResult: result={0} status={1}", Result, Status);
		}
	}
}
