/*
 * Tests whether an option carries a given request id, in either its value or its error.
 */
using System;
using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Extensions
{
    public static class OptionExtensions
    {
        public static bool HasRequestId(this Option<Guid, SynchronizationError> option, Guid request)
        {
            // Both branches become a Guid: the held value itself, or the error's RequestId.
            return option.Match(guid => guid, error => error.RequestId).Equals(request);
        }

    }
}
