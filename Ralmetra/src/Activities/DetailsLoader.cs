/*
 * Loads the catalogue details of one item on a background thread through the support-library
 * AsyncTaskLoader lifecycle. LoadInBackground wraps the outcome in a DetailsLoaderResult, so a
 * failed fetch reaches the UI as a result with Succeed false rather than as an exception. The last
 * result is kept in _result: OnStartLoading hands it back without fetching again, and OnReset
 * clears it so the next start fetches anew.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Reader.Sync;
using Ralmetra.Reader.Sync.Catalogue;
using Exception = System.Exception;
using Object = global::Java.Lang.Object;

namespace Ralmetra.Activities
{
	/// <summary>
	/// Derives from Java.Lang.Object so it can travel through the loader's Object-typed
	/// LoadInBackground and DeliverResult.
	/// </summary>
	class DetailsLoaderResult : Java.Lang.Object
	{
		public bool Succeed { get; set; }
		public DetailedItemNewResponse DetailedItem { get; set; }
		
		public DetailsLoaderResult(bool succeed, DetailedItemNewResponse detailedItem = null)
		{
			Succeed = succeed;
			DetailedItem = detailedItem;
		}
	}
	class DetailsLoader : global::Android.Support.V4.Content.AsyncTaskLoader
	{
		private DetailsLoaderResult _result;
		private ItemDetailsRetriever _itemDetailsRetriever;
		private long _itemId;

		public DetailsLoader(Context context, long itemId) : base(context)
		{
			_itemId = itemId;
			_itemDetailsRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
		}

		public override Object LoadInBackground()
		{
			try
			{
				var details = _itemDetailsRetriever.GetDetails(_itemId, null, true, false);
				_result = new DetailsLoaderResult(true, details);
				return _result;
			}
			catch (Exception)
			{
				_result = new DetailsLoaderResult(false, null);
				return _result;
			}
		}
        public override void DeliverResult(Object data)
        {
            // Results that arrive after a reset are dropped, and results while stopped are not
            // delivered.
            if (IsReset)
            {
	            return;
	        }

            if (IsStarted)
            {
	            base.DeliverResult(data);
	        }
	    }

	    protected override void OnStartLoading()
	    {
            // A cached result is delivered at once, with no network call.
            if (_result != null)
            {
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

            if (_result != null)
            {
                _result = null;
            }
	    }
	}
}
