/*
 * Exception for an audiobook that could not be bought after an unlimited state refresh; the cause
 * comes before the id here, and a null cause throws ArgumentNullException.
 */
using System;

namespace Ralmetra.Mobile.Domain.Exceptions
{
    public class RequireUnlimitedStateRefreshException : Exception
    {
        public RequireUnlimitedStateRefreshException(Exception e, long id) : base(
            $"Cannot buy audiobook after refreshing unlimited state, for audiobook with id {id}",
            e
        )
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
        }
    }
}
