/*
 * Exception whose message names the audiobook id and the optional buy status; a null status prints
 * as empty text.
 */
using System;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class BuyAudioException : Exception
    {
        public BuyAudioException(long audiobookId, BuyStatus? status) : base(
            $"Unable to buy audio: {audiobookId} buy status:{status}"
        )
        {
        }
    }
}
