/*
 * Declares the entry points for push handling: initialisation, incoming messages and new tokens.
 * Each message and token comes paired with its token type.
 */
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Push
{
    public interface IPushService
    {
        void Init();

        void OnMessageReceived(Message message, PushTokenType tokenType);

        void OnNewToken(string token, PushTokenType tokenType);
    }
}
