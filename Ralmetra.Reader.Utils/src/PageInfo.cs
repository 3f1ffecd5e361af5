/*
 * Describes one page of a chapter as a span between two positions, with the unit given by the
 * subclass through Measure; WCPageInfo measures in word counts and also keeps the chapter's total
 * word count.
 */
namespace Ralmetra.Reader.Utils
{
	public abstract class PageInfo
	{
		public enum MeasureType
		{
			WordsCount,
			Percent,
			Bytes
		}

		public double Start;
		public double End;
		/// <summary>
		/// Set by the constructor to End minus Start, e.g. 120 to 450 gives 330; it is not
		/// recomputed if Start or End change later.
		/// </summary>
		public double Length = -1;

		public string Description;
		public string Chapter;
		public short ChapterIdx = -1;

		public abstract MeasureType Measure{ get; }

		public PageInfo(string chapter, short chapterIdx, double start, double end) 
		{
			Chapter = chapter;
			ChapterIdx = chapterIdx;
			Start = start;
			End = end;
			Length = end - start;
		}
	}

	public class WCPageInfo : PageInfo
	{
		public int TotalChaptWC;

		public override MeasureType Measure{ get{ return MeasureType.WordsCount; } }

		/// <summary>
		/// Word counts are widened to double for the base span.
		/// </summary>
		public WCPageInfo(string chapter, short chapterIdx, int totalChaptWc, int startWC, int endWC)
			: base(chapter, chapterIdx, startWC, endWC)
		{
			TotalChaptWC = totalChaptWc;
		}
	}
}
