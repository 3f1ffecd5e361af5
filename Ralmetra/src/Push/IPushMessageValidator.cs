/*
 * Checks a push message and returns an optional PushRejection for it.
 */
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Push
{
    public interface IPushMessageValidator
    {
        Option<PushRejection> Validate(Message message);
    }
}
