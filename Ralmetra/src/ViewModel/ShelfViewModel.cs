using System.Collections.Generic;
using Ralmetra.Model.Shelf;

namespace Ralmetra.ViewModel
{
	/// <summary>
	/// Holds the shelf's book list, view type and a scroll flag. A new instance starts with an
	/// empty list and the Basic view type.
	/// </summary>
	public class ShelfViewModel
	{
		public List<ShelfItem> BookList { get; set; }

		public ShelfViewType ViewType { get; set; }

		public bool ScrollAfterDownload { get; set; }

		public ShelfViewModel()
		{
			BookList = new List<ShelfItem>();
			ViewType = ShelfViewType.Basic;
		}
	}
}
