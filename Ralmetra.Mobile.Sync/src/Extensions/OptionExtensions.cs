/*
 * Tells whether the option carries the given request id, taken from the value when present and
 * otherwise from the error's RequestId.
 */
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class OptionExtensions
{
    public static bool HasRequestId(this Option<Guid, SynchronizationError> option, Guid request)
    {
        return option.Match(
            guid => guid,
            error => error.RequestId)
            .Equals(request);
    }
}
