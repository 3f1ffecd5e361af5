/*
 * Span between two mapped positions; WordCount counts both ends inclusively, so word indexes 10
 * and 14 give 5.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using Ralmetra.Core.Epub;

	public sealed class MappedTextRegion
	{
		public MappedEpubPosition Start { get; private set; } 

		public MappedEpubPosition End { get; private set; } 

		public int WordCount { get; private set; } 

		internal MappedTextRegion(MappedEpubPosition start, MappedEpubPosition end)
		{
			if (start == null)
				throw new ArgumentNullException("start");

			if (end == null)
				throw new ArgumentNullException("end");

			Start = start;
			End = end;
			WordCount = end.WordIndex - start.WordIndex + 1;
		}
	}
}
