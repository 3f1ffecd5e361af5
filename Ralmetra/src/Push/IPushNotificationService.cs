/*
 * Shows a push message, given the message and its token type.
 */
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Push
{
    public interface IPushNotificationService
    {
        void Show(Message message, PushTokenType tokenType);
    }
}
