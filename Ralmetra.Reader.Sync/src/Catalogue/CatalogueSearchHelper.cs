/*
 * Pages through catalogue search results by handing each request to a CatalogueInfoPrefetcher
 * built from the page size and buffer count. The constructor gives the prefetcher a placeholder
 * request sorted by ascending price, so the indexer works before any real search. Search keeps the
 * current prefetcher unless the new request differs in genre, pattern, sort or category. It then
 * reads the page from the prefetcher and remembers it for Get.
 */
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class CatalogueSearchHelper
	{
		ItemResponseNew requested;

		public CatalogueSearchHelper(int itemsOnPage, int pagesInBuffer, string host)
		{
			ItemsOnPage = itemsOnPage;
			BufferedPageCount = pagesInBuffer;
			Host = host;
			
			// setup fake request to be able to create Prefetcher in ctor
			var r = new SearchRequest(CatalogueConsts.CatalogueHost)
			{
				Sort = SortType.PriceAscending,
				UserName = Config.Instance.UserName,
				IsColor = Platform.Instance.ScreenProxy.IsColor,
				AcceptedFormats = Platform.Instance.NativeLib.SupportedFormats,
				AcceptsHybrid = Platform.Instance.NativeLib.SupportsHybridIssues,
			};

			Prefetcher = new CatalogueInfoPrefetcher(BufferedPageCount, ItemsOnPage, r);
		}

		public CatalogueInfoPrefetcher Prefetcher
		{
			get;
			private set;
		}

		public int ItemsOnPage
		{
			get;
			private set;
		}

		public int BufferedPageCount
		{
			get;
			private set;
		}

		public string Host
		{
			get;
			private set;
		}

		public ItemResponseNew this[int p]
		{
			get
			{
				// Passes the prefetcher's own request, so the check in Search finds no change and
				// the existing prefetcher serves the page.
				return Search(Prefetcher.Search, p);
			}
		}

		public ItemResponseNew Search(SearchRequest searchReq, int page)
		{
			if (Prefetcher == null)
			{
				Prefetcher = new CatalogueInfoPrefetcher(BufferedPageCount, ItemsOnPage, searchReq);
			}
			else
			{
				// Only these four fields are compared. A request that differs in other fields,
				// such as user name or formats, reuses the old prefetcher and its old request.
				if (Prefetcher.Search.GenreId != searchReq.GenreId
					|| Prefetcher.Search.Pattern != searchReq.Pattern
					|| Prefetcher.Search.Sort != searchReq.Sort
					|| Prefetcher.Search.Category != searchReq.Category)
				{
					Prefetcher = new CatalogueInfoPrefetcher(BufferedPageCount, ItemsOnPage, searchReq);
				}
			}
			
			requested = Prefetcher[page];
			return requested;
		}

		public ItemResponseNew Get()
		{
			return requested;
		}
		
		public SearchRequest LastSearch {
			get {
				if (Prefetcher == null) {
					return null;
				}
				return Prefetcher.Search;
			}
		}
	}
}
