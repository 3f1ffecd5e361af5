/*
 * Holds the reader's search state. Clear resets the finder and empties the match list in place. It
 * sets CurrentSearchMatch to -1 and every flag to false.
 */
using System.Collections.Generic;
using Ralmetra.Core.Epub.Reader.Search;

namespace Ralmetra.Activities.WP7Epub
{
	public class WP7SearchState
	{
		public EpubTextFinder TextFinder { get; set; }
		public List<FoundMatch> SearchMatches { get; set; }
		public int CurrentSearchMatch { get; set; }
		public bool HasMoreSearchResults { get; set; }
		public bool SearchStarted { get; set; }
		public bool SearchReady { get; set; }
		public bool IsSearchBarVisible { get; set; }

		public void Clear()
		{
			if (TextFinder != null)
				TextFinder.Reset();
			if (SearchMatches != null)
				SearchMatches.Clear();
			CurrentSearchMatch = -1;
			HasMoreSearchResults = false;
			SearchStarted = false;
			SearchReady = false;
			IsSearchBarVisible = false;
		}
	}
}
