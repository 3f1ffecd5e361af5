/*
 * Loads one main-screen shelf of at most four items in the background: Reading from the local item
 * search, Bestsellers and Recent from the catalogue. One shared prefetcher serves both catalogue
 * shelves, so DownloadShelf points it at the wanted request and resets its page under _fetchLock
 * before each fetch. Each catalogue list is cached per request once fetched. A download failure
 * yields null, which LoadInBackground turns into a result flagged false; the finished result is
 * kept for OnStartLoading and cleared by OnReset.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Model.Shelf;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Extensions;

namespace Ralmetra.Activities
{
    class ListLoader : global::Android.Support.V4.Content.AsyncTaskLoader
    {
        /// <summary>
        /// Shelf size, used as the catalogue request count, the local search limit and the cap on
        /// every list.
        /// </summary>
        const int BooksOnShelf = 4;

        private CatalogueInfoPrefetcher _prefetcher;
        private SearchRequest _newSearchRequest;
	    private SearchRequest _bestsellersSearchRequest;

	    private List<ShelfItem> _newBooks;
	    private List<ShelfItem> _bestsellerBooks;
	    private ListLoaderResult _result;
        private MainScreenBooksFragment.MainScreenShelf _shelf;
        /// <summary>
        /// Serializes use of the single _prefetcher, whose search and page are changed before each
        /// fetch.
        /// </summary>
        private object _fetchLock = new object();
	
	    public ListLoader(Context context, MainScreenBooksFragment.MainScreenShelf shelf) : base(context)
	    {
            _shelf = shelf;
            _newSearchRequest = context.Create(SortType.Date, count: BooksOnShelf);
            _newSearchRequest.IconSize = context.NeedsBiggestImage() ? IconSize.XXLarge : IconSize.Large;

		    _bestsellersSearchRequest = context.Create(SortType.Popularity, count: BooksOnShelf);
            _bestsellersSearchRequest.IconSize = context.NeedsBiggestImage() ? IconSize.XXLarge : IconSize.Large;

            if (RalmetraApplication.ShowOnlyFreeBooks)
            {
                _newSearchRequest.FreeOnly = true;
                _bestsellersSearchRequest.FreeOnly = true;
            }

            // Built on the Recent request, but DownloadShelf calls UpdateSearch before every
            // fetch, so it serves either catalogue shelf.
            _prefetcher = new CatalogueInfoPrefetcher(1, BooksOnShelf, _newSearchRequest);
	    }

        public override Java.Lang.Object LoadInBackground()
        {
            var result = new List<ShelfItem>();
            // Any other shelf value leaves the empty list, which still counts as success.
            switch (_shelf)
	        {
                case MainScreenBooksFragment.MainScreenShelf.Reading:
		            result = GetCurrentlyRead();
                    break;
                case MainScreenBooksFragment.MainScreenShelf.Bestsellers:
                    result = DownloadShelf(_bestsellersSearchRequest);
		            break;
                case MainScreenBooksFragment.MainScreenShelf.Recent:
                    result = DownloadShelf(_newSearchRequest);
		            break;
                default:
                    break;
	        }

            // Only a null from DownloadShelf makes the first argument false.
            this._result = new ListLoaderResult(result != null, result, _shelf);
            return this._result;
        }

	    public override void DeliverResult(Java.Lang.Object data)
	    {
	        if (IsReset) {
	            return;
	        }

            if (IsStarted)
            {
	            base.DeliverResult(data);
	        }
	    }

	    protected override void OnStartLoading()
	    {
	        // A cached result is reused only when it belongs to this loader's shelf.
	        if (_result != null && _result.Shelf == _shelf) {
	            DeliverResult(_result);
	            return;
	        }

	        ForceLoad();
	    }

	    protected override void OnStopLoading()
	    {
	        CancelLoad();
	    }

	    protected override void OnReset()
	    {
	        OnStopLoading();

	        if (_result != null) {
	            _result = null;
	        }
	    }

        /// <summary>
        /// Takes up to four downloaded ebooks by most recent reading; if fewer, fills the rest with
        /// never-opened downloads, newest first. Example: one read book means up to eight
        /// never-opened books are queried, that book's id is excluded, and three are taken.
        /// </summary>
        private List<ShelfItem> GetCurrentlyRead()
		{
            List<VersionInfo> shelf = new List<VersionInfo>();
			SearchArgument currentlyReadSearchArgument = new SearchArgument
			{
                Limit = BooksOnShelf,
				Order = ItemSortOrder.DATE_READ_DESC,
				AllowEbooks = true,
				AllowPapers = false,
				OnlyDownloaded = true,
				OmitManuals = true,
				OmitPlatformExtension = true
			};
			List<VersionInfo> currentlyRead = ItemSearch.FindBooks(currentlyReadSearchArgument);
            // A lazy query over currentlyRead, evaluated again for each Contains check below.
            var readIndices = from book in currentlyRead select book.Id;
		    shelf.AddRange(currentlyRead);

            // If user read fewer than 4 books, add not read
            if (currentlyRead.Count < 4)
			{
                // Reuses the same argument object, so the earlier filters still apply; the doubled
                // limit leaves room for entries dropped as duplicates.
                currentlyReadSearchArgument.Limit = 2 * BooksOnShelf;
                currentlyReadSearchArgument.Order = ItemSortOrder.DATE_DOWNLOAD_DESC;
                currentlyReadSearchArgument.OnlyNeverAccessed = true;
				
                var notRead = from book in ItemSearch.FindBooks(currentlyReadSearchArgument) where !readIndices.Contains(book.Id) select book;
				
				// FindBooks for unread books runs here, when AddRange enumerates the lazy query.
				IEnumerable<VersionInfo> x = notRead.Take(BooksOnShelf - currentlyRead.Count);
				shelf.AddRange(x);
			}

            var list = from vi in shelf select new ShelfItem(vi.IconUrl)
            {
                Title = vi.DocumentName, 
                Id = vi.Id
            };
            // The merged list is sorted again, so read and unread items are not kept in separate
            // groups.
            return (from item in list orderby item.LastAccess descending, item.DownloadDate descending select item).ToList();
		}

        private List<ShelfItem> DownloadShelf(SearchRequest request)
	    {
	        // Requests are matched by reference, and a cached list returns without taking the
	        // lock.
	        if (request == _bestsellersSearchRequest && _bestsellerBooks != null) {
	            return _bestsellerBooks;
	        }

	        if (request == _newSearchRequest && _newBooks != null) {
	            return _newBooks;
	        }

	        lock (_fetchLock)
		    {
	            try
	            {
                    _prefetcher.UpdateSearch(request);
                    // Resetting the page keeps the fetched page from depending on the previous use
                    // of the shared prefetcher.
                    _prefetcher.CurrentPage = -1;

	                var list = (from x in _prefetcher.Next().Items select new ShelfItem
				        {
					        CoverUrl = x.CoverUrl, 
					        HasCover = true, 
					        DocId = x.Id, 
					        Title = x.Title,
					        AdultsOnly = x.AdultsOnly
			        }).Take(BooksOnShelf).ToList();

                    // Only the first successful list is cached; a failure stores nothing, so a
                    // later load tries again.
                    if (request == _bestsellersSearchRequest && _bestsellerBooks == null) {
                        _bestsellerBooks = list;
                    } else if (request == _newSearchRequest && _newBooks == null) {
                        _newBooks = list;
                    }

					return list;
	            }
	            catch (Exception)
	            {
	                // Any fetch failure becomes null, which LoadInBackground reports as an
	                // unsuccessful result.
	                return null;
	            }
            }
	    }
    }
}
