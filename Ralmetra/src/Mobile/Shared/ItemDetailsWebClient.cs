/*
 * Fetches catalogue details for one item on each subscription and exposes only its audio duration,
 * lector name and sample URL, passing any retrieval exception to OnError.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Reader.Sync.Catalogue;

namespace Ralmetra.Mobile.Shared
{
	public class ItemDetailsWebClient : IItemDetailsWebClient
	{
		/// <summary>
		/// Created once per client and reused by every GetDetailsForItem call.
		/// </summary>
		readonly ItemDetailsRetriever _itemDetailsRetriever;


		public ItemDetailsWebClient()
		{
			_itemDetailsRetriever = new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost);
		}

		public IObservable<ItemDetails> GetDetailsForItem(long itemId)
		{
			return Observable.Create<ItemDetails>(obs =>
			{
				try
				{
					var detailsNewResponse = _itemDetailsRetriever.GetDetails(itemId, null);
					var details = new ItemDetails
					{
						AudioDuration = detailsNewResponse.AudioDuration,
						AudioLectorName = detailsNewResponse.AudioLectorName,
						AudioSampleUrl = detailsNewResponse.AudioSampleUrl
					};

					obs.OnNext(details);
					obs.OnCompleted();
				}
				catch (Exception e)
				{
					obs.OnError(e);
				}

				return System.Reactive.Disposables.Disposable.Empty;
			});
		}
	}
}
