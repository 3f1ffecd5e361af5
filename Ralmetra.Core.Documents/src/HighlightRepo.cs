/*
 * Keeps a shared list of highlight selections, reached through Instance, which the static
 * constructor creates once. Each lookup scans the whole list: by start node file position, by an
 * offset inside a selection's inclusive bounds, or by overlap with a range.
 */
using System.Collections.Generic;

namespace Ralmetra.Core.Documents
{
	public class HighlightRepo
	{
		static HighlightRepo ()
		{
			Instance = new HighlightRepo ();
		}

		public static HighlightRepo Instance {
			get;
			protected set;
		}

		public List<Selection> Highlights {
			get;
			protected set;
		}

		public HighlightRepo ()
		{
			Highlights = new List<Selection> ();
		}

		public void Add (Selection sel)
		{
			Highlights.Add (sel);
		}

		public bool Contains (long filePos)
		{
			List<Selection> selections = GetSelectionsFor (filePos);
			return selections != null && selections.Count > 0;
		}

		public List<Selection> GetSelectionsForNode (long nodeFilePos)
		{
			return Highlights.FindAll (sel => sel.StartNode.FilePos == nodeFilePos);
		}

		public List<Selection> GetSelectionsFor (long filePos)
		{
			return Highlights.FindAll (sel => sel.Start.Offset <= filePos && sel.End.Offset >= filePos);
		}

		public List<Selection> GetSelectionsForRange (long start, long end)
		{
			// Touching ends do not count: selection [10,20] and range 20 to 30 fail End > start,
			// since 20 > 20 is false.
			return Highlights.FindAll (sel => sel.Start.Offset < end && sel.End.Offset > start);
		}
	}
}
