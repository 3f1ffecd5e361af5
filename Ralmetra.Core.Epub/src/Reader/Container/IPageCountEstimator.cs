/*
 * Declares a disposable estimator of total pages that maps page numbers and percents to chapters
 * and positions, updated per changed chapter or reset on configuration change.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
	public interface IPageCountEstimator : IDisposable
	{
		void UpdateEstimation (Chapter changed);

		void Reset (ConfigChangedEventArgs args);

		int TotalPages { get; }

		EpubPosition GetPositionForPage (int page);

		EpubPosition GetPositionForPercent (double percent);

		Chapter GetChapterForPage (int page);

		Chapter GetChapterForPercent (double percent);

		/// <summary>
		/// Returns an integer percent, unlike the double percents the lookups above take.
		/// </summary>
		int GetPercentForPosition (Chapter c, int offsetInChapter);
	}

	public enum PageEstimation
	{
		Consts,
		Dynamic
	}
}
