/*
 * Declares fetching an item's details by id as an observable.
 */
using Ralmetra.Mobile.Common.Sync;
using System;

namespace Ralmetra.Mobile.Common.Comm
{
    public interface IItemDetailsWebClient
    {
        IObservable<ItemDetails> GetDetailsForItem(long itemId);
    }
}
