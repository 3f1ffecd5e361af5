/*
 * Exception whose message names the already bought item's id, wrapping the given cause without a
 * null check.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class ItemAlreadyBoughtException : Exception
    {
        public ItemAlreadyBoughtException(long id, Exception e) : base(
            $"Item already bought id {id}",
            e
        )
        {
        }
    }
}
