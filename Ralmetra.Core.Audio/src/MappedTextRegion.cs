/*
 * Span of text between two sync points, with an inclusive word count: words 10 to 14 give 5.
 */
using System;

namespace Ralmetra.Core.Audio {
	public sealed class MappedTextRegion {
		internal MappedTextRegion(MappedEpubPosition start,MappedEpubPosition end) {
			if(start==null) throw new ArgumentNullException(nameof(start));
			if(end==null) throw new ArgumentNullException(nameof(end));
			Start=start;
			End=end;
			WordCount=end.WordIndex-start.WordIndex+1; //include last one at index
		}

		public MappedEpubPosition Start { get; private set; }

		public MappedEpubPosition End { get; private set; }

		public int WordCount { get; private set; }
	}
}
