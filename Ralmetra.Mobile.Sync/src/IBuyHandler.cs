/*
 * Starts a purchase for a book id, returning either the response or the exception raised.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Optional;

namespace Ralmetra.Mobile.Sync;

public interface IBuyHandler
{
    Option<BuyStatusNewResponse, Exception> StartTransaction(long bookId, bool onlyUnlimited);
}
