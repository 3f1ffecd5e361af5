using System.Collections.Generic;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Model.Catalogue;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Sync.Catalogue;
using Ralmetra.Mobile.Common;

namespace Ralmetra.ViewModel
{
	/// <summary>
	/// Holds catalogue screen state so it can be restored; defaults show news in the basic view
	/// with all formats and all audio.
	/// </summary>
	public class CatalogueViewModel
	{
		public CatalogueViewModel()
		{
			BooksType = BooksType.News;
			ViewType = ViewType.Basic;

			BookList = new List<CatalogueItem>();

			AudioContentFilter = AudioContentFilter.Any;
			FormatFilter = CatalogueFormatFilter.All;
		}

		/// <summary>
		/// Filter (used in author or category view).
		/// Id -> autor_id or category_id
		/// </summary>
		public long? SelectedCategoryId { get; set; }

		public BooksType BooksType { get; set; }

		/// <summary>
		/// If not null or empty SearchText is performed (full text search).
		/// </summary>
		public string SearchText { get; set; }

		public ViewType ViewType { get; set; }

		/// <summary>
		/// Current view snapshot of the items (for the same parameters).
		/// </summary>
		public List<CatalogueItem> BookList { get; set; }

		/// <summary>
		/// User's scroll position - the first visible book on the screen
		/// (defined by Id).
		/// </summary>
		public int? FirstVisibileItemId { get; set; }

		public int? NumColumns { get; set; }

		public CatalogueFormatFilter FormatFilter { get; set; }

		public int? CurrentPrefetcherPage { get; set; }

		public SearchRequest CurrentPrefetcherRequest { get; set; }

		public CatalogueInfoPrefetcher Prefetcher;

		public SortType? CurrentSortType { get; set; }

		public int? TotalItems { get; set; }

		public AudioContentFilter AudioContentFilter { get; set; }

		public bool FormatSelectionInProgress { get; set; }

		/// <summary>
		/// Backed by the global GUI settings rather than this instance, so every catalogue view
		/// shares it; an unset value reads as false.
		/// </summary>
		public bool UnlimitedOnly
		{
			get
			{
				return Config.Instance.GuiSettings.ShowOnlyUnlimitedContentInCatalogue ?? false;
			}
			set
			{
				Config.Instance.GuiSettings.ShowOnlyUnlimitedContentInCatalogue = value;
			}
		}

		public string UserBrand { get; set; }
	}
}
