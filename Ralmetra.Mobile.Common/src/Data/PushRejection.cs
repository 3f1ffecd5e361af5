using System.Linq;
using Optional;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;

namespace Ralmetra.Mobile.Common.Data
{
    public enum PushRejectionReason
    {
        UnsupportedAction,
        IncompatibleVersion,
        MissingRequiredParameter,
        DifferentParameterValue,
        DifferentLanguage,
        UserNotLoggedIn,
        DeviceNotActivated,
    }

    /// <summary>
    /// Why an incoming push was not shown: the reason, the value the message asked for and the
    /// value the app has (both absent where the check compares nothing).
    /// </summary>
    public sealed class PushRejection
    {
        private PushRejection(PushRejectionReason reason, Option<string> expectedValue, Option<string> currentValue)
        {
            Reason = reason;
            ExpectedValue = expectedValue;
            CurrentValue = currentValue;
        }

        public PushRejectionReason Reason { get; }

        public Option<string> ExpectedValue { get; }

        public Option<string> CurrentValue { get; }

        public static PushRejection MissingFilterValue { get; } =
            new PushRejection(PushRejectionReason.MissingRequiredParameter, Option.None<string>(), Option.None<string>());

        public static PushRejection InvalidActionType(PushAction action) =>
            new PushRejection(PushRejectionReason.UnsupportedAction, action.ToString().Some(), Option.None<string>());

        public static PushRejection InvalidProtocolVersion(PushProtocol protocol, PushProtocol supportedProtocol) =>
            new PushRejection(PushRejectionReason.IncompatibleVersion, protocol.ToString().Some(), supportedProtocol.ToString().Some());

        public static PushRejection InvalidCountry(string expectedCountry, string currentCountry) =>
            new PushRejection(PushRejectionReason.DifferentParameterValue, expectedCountry.SomeNotNull(), currentCountry.SomeNotNull());

        public static PushRejection InvalidLanguage(string expectedLanguage, string currentLanguage) =>
            new PushRejection(PushRejectionReason.DifferentLanguage, expectedLanguage.SomeNotNull(), currentLanguage.SomeNotNull());

        public static PushRejection InvalidLoggedIn(bool expected, bool actual) =>
            new PushRejection(PushRejectionReason.UserNotLoggedIn, expected.ToString().Some(), actual.ToString().Some());

        public static PushRejection InvalidTargetGroup(UnlimitedState[] targetGroups, Option<UnlimitedState> currentState) =>
            new PushRejection(PushRejectionReason.DeviceNotActivated, string.Join(",", targetGroups.Select(g => g.ToString())).Some(),
                currentState.Map(s => s.ToString()));

        public override string ToString() =>
            $"{Reason}: expected {ExpectedValue.ValueOr("-")}, current {CurrentValue.ValueOr("-")}";
    }
}
