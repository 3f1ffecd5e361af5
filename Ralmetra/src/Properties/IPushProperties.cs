/*
 * Holds push-related properties as Option values: activation, the registration id and token type,
 * the server address, the user name, the country, the unlimited state, and a pending token with
 * its type. Any of them may be absent, so readers must handle None rather than null. Init is
 * declared alongside them. SetPendingToken takes the token and its type together, and
 * ClearPendingToken takes no arguments, which keeps the pending pair apart from the registered
 * one.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Properties
{
    public interface IPushProperties
    {
        Option<bool> IsActivated
        {
            get;
        }

        Option<string> PushRegistrationId
        {
            get;
        }

        Option<PushTokenType> PushRegistrationType
        {
            get;
        }

        Option<string> ServerAddress
        {
            get;
        }

        Option<string> UserName
        {
            get;
        }

        Option<Country> Country
        {
            get;
        }

        Option<UnlimitedState> UnlimitedState
        {
            get;
        }

        Option<string> PendingToken
        {
            get;
        }

        Option<PushTokenType> PendingTokenType
        {
            get;
        }

        void Init();
        void SetPendingToken(string token, PushTokenType tokenType);

        void ClearPendingToken();
    }
}
