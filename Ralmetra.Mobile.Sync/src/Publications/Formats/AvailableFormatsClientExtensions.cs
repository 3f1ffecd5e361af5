/*
 * Looks up, through an available-formats client, a remote id to buy for one title and sale
 * channel. The two public methods differ only in the client query they pass in. The shared helper
 * runs that query, reads just the first response of the async stream and passes it to
 * ExtractRemoteId, which takes the first id of the first book format from the list that matches
 * the channel. Failures come back as Option.None carrying a message rather than as exceptions; a
 * null client is the only exception thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.Api3.AvailableFormats.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;

namespace Ralmetra.Mobile.Sync.Publications.Formats
{
    public static class AvailableFormatsClientExtensions
    {
        public static async Task<Option<long, string>> ProvideEbookIdToBuy(this IAvailableFormatsClient client, SaleChannels salesChannel, long remoteId)
        {
            // Wraps the single id in a sequence and passes it, with the "epub" argument and the
            // channel, to GetAudiosAvailableFormats.
            return await ProvideRemoteIdToBuy(client, salesChannel, formatsClient => formatsClient
                .GetAudiosAvailableFormats(remoteId.AsEnumerable(), "epub", salesChannel));
        }

        public static async Task<Option<long, string>> ProvideAudioIdToBuy(this IAvailableFormatsClient client, SaleChannels salesChannel, long remoteId)
        {
            // Passes the single id and channel to GetEbooksAvailableFormats; no format string is
            // given here.
            return await ProvideRemoteIdToBuy(client, salesChannel, formatsClient => formatsClient
                    .GetEbooksAvailableFormats(remoteId.AsEnumerable(), salesChannel));
        }

        private static async Task<Option<long, string>> ProvideRemoteIdToBuy(IAvailableFormatsClient client, SaleChannels salesChannel, Func<IAvailableFormatsClient, IAsyncEnumerable<AvailableFormatsResponseDTO>> func)
        {
            // A null client throws here, before the try, so it reaches the caller instead of
            // becoming a None.
            if (client is null)
                throw new ArgumentNullException(nameof(client));

            try
            {
                var formatsResult = func.Invoke(client);

                // The return inside the loop ends enumeration after the first response, so later
                // responses are never read; an empty stream falls through to the "no available
                // formats" None.
                await foreach (var resp in formatsResult)
                {
                    return ExtractRemoteId(resp, salesChannel);
                }
            }
            catch (Exception ex)
            {
                // Any exception from building or enumerating the query is logged and turned into a
                // None carrying the exception message.
                nameof(AvailableFormatsClientExtensions).LogError(nameof(ProvideRemoteIdToBuy), ex);

                return Option.None<long, string>(ex.Message);
            }

            return Option.None<long, string>("there were no available formats");
        }
        
        private static Option<long, string> ExtractRemoteId(AvailableFormatsResponseDTO resp, SaleChannels salesChannel)
        {
            // A null response or one that is not successful gives None before any format is read.
            if (resp == null || !resp.IsSuccess)
                return Option.None<long, string>("ExtractRemoteId - unable to get remote id");

            if (resp.BookFormats.IsEmpty())
                return Option.None<long, string>("ExtractRemoteId - unable to get remote id, book formats are empty");

            // Only BookFormats[0] is consulted. Unlimited reads UnlimitedIds and every other
            // channel reads LibraryUnlimitedIds; for example, UnlimitedIds [42, 7] with Unlimited
            // gives Some(42).
            switch (salesChannel)
            {
                case SaleChannels.Unlimited:
                {
                    if (resp.BookFormats[0].UnlimitedIds.IsEmpty())
                        return Option.None<long, string>("ExtractRemoteId - unable to get remote id, no unlimited ebook is available");

                    var remoteId = resp.BookFormats[0].UnlimitedIds[0];
                    return Option.Some<long, string>(remoteId);
                }

                default:
                {
                    if (resp.BookFormats[0].LibraryUnlimitedIds.IsEmpty())
                        return Option.None<long, string>("ExtractRemoteId - unable to get ebook id, no library unlimited remote is available");

                    var remoteId = resp.BookFormats[0].LibraryUnlimitedIds[0];
                    return Option.Some<long, string>(remoteId);
                }
            }
        }
    }
}
