/*
 * Wraps a string-to-int dictionary of live objects in a record.
 */
using System.Collections.Generic;

namespace Ralmetra.Mobile.UITests.Common.Backdoor
{
	public record MemoryDump
	{
		public MemoryDump(IDictionary<string, int> LiveObjects)
		{
			// Keeps the caller's dictionary reference, so later changes to it show through.
			this.LiveObjects = LiveObjects;
		}

		public IDictionary<string, int> LiveObjects { get; init; }

		public void Deconstruct(out IDictionary<string, int> LiveObjects)
		{
			LiveObjects = this.LiveObjects;
		}
	}
}
