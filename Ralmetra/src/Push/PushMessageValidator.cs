/*
 * Decides whether an incoming push message may be shown, returning a PushRejection that names the
 * first failed check, or None when the message passes. Validate lets RunSync through at once, then
 * checks the protocol version, the action type and the filter in that order. The filter checks
 * compare the message's target group, language, country and logged-in flag against the device
 * state held in IPushProperties and the current UI culture. Each check returns None to pass, and
 * Else runs the next check only while the result is still None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;
using Ralmetra.Properties;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Push;

public class PushMessageValidator : IPushMessageValidator
{
    /// <summary>
    /// Highest protocol accepted; ValidateVersion compares by enum order, so lower values pass too.
    /// </summary>
    private const PushProtocol SupportedPushProtocol = PushProtocol.OpenInAppUrl;

    private readonly IPushProperties _pushProperties;

    public PushMessageValidator(IPushProperties pushProperties)
    {
        _pushProperties = pushProperties ?? throw new ArgumentNullException(nameof(pushProperties));
    }

    public Option<PushRejection> Validate(Message message)
    {
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        // RunSync skips the version and filter checks entirely.
        if (message.ActionType == PushAction.RunSync)
            return Option.None<PushRejection>();

        var result = ValidateVersion(message.Version)
            .Else(() => ValidateActionType(message.ActionType))
            .Else(() => ValidateFilter(message.Filter));
        return result;
    }

    private Option<PushRejection> ValidateFilter(Filter filter)
    {
        // A message without a filter is rejected with MissingFilterValue instead of being treated
        // as unrestricted.
        var option = filter.SomeNotNull();
        return option.Match(f =>
            {
                // An unset LoggedIn becomes None, which both the target-group and logged-in checks
                // read as "no requirement".
                var loggedIn = f.LoggedIn.ToOption();
                // Order matters: a target-group rejection hides any later language, country or
                // logged-in mismatch.
                var result = ValidateTargetGroup(f.TargetUnlimitedGroups, loggedIn)
                    .Else(() => ValidateLanguage(f.Language))
                    .Else(() => ValidateCountry(f.Country))
                    .Else(() => ValidateLoggedIn(loggedIn));
                return result;
            }
            , () => PushRejection.MissingFilterValue.Some()
        );
    }

    private Option<PushRejection> ValidateCountry(PushLocale country)
    {
        if (country == PushLocale.Any)
            // Filter not set
            return Option.None<PushRejection>();

        // The enum name is upper-cased so it can be compared with the upper-case ISO code of the
        // device country.
        var commCountry = country.ToString().ToUpper();

        // With no device country this is null, so any country filter that is set rejects the
        // message.
        var currentCountry = _pushProperties.Country.Map(c => c.ToIsoCode()).ValueOrDefault();

        return commCountry == currentCountry ? Option.None<PushRejection>() : PushRejection.InvalidCountry(commCountry, currentCountry).Some();
    }

    private Option<PushRejection> ValidateLoggedIn(Option<bool> loggedIn) => loggedIn.FlatMap(expected =>
    {
        // A missing activation state counts as false, so a message requiring LoggedIn true is
        // rejected.
        var actual = _pushProperties.IsActivated.ValueOrDefault();
        return expected == actual ? Option.None<PushRejection>() : PushRejection.InvalidLoggedIn(expected, actual).Some();
    });

    /// <summary>
    /// RunSync is listed here as well, although Validate returns before reaching this check for it.
    /// </summary>
    private static Option<PushRejection> ValidateActionType(PushAction action) => IsActionSupported(action) ? Option.None<PushRejection>() : PushRejection.InvalidActionType(action).Some();

    private static bool IsActionSupported(PushAction action) => SupportedActions.Contains(action);

    private static readonly List<PushAction> SupportedActions = new() { PushAction.MainScreen, PushAction.OpenUrl, PushAction.RunSync, PushAction.OpenInAppUrl };

    private static Option<PushRejection> ValidateLanguage(PushLocale language)
    {
        if (language == PushLocale.Any)
            // Filter for language not set
            return Option.None<PushRejection>();

        var commLanguage = language.ToString().ToUpper();
        // The filter is matched against the UI language, not the device country used by
        // ValidateCountry.
        var currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper();
        return commLanguage == currentLanguage ? Option.None<PushRejection>() : PushRejection.InvalidLanguage(commLanguage, currentLanguage).Some();
    }

    /// <summary>
    /// A null group list means no target filter. When the device is activated, its UnlimitedState
    /// must appear in the list, and a missing state is always a rejection. When it is not
    /// activated, the message must instead be aimed at new users.
    /// </summary>
    private Option<PushRejection> ValidateTargetGroup(UnlimitedState[] targetGroups, Option<bool> loggedIn) => targetGroups.SomeNotNull().FlatMap(groups => _pushProperties.IsActivated.ValueOrDefault()
            ? _pushProperties.UnlimitedState.Map(unlimitedState => groups.Any(g => g == unlimitedState) ? Option.None<PushRejection>() : PushRejection.InvalidTargetGroup(targetGroups, unlimitedState.Some()).Some())
                .ValueOr(() => PushRejection.InvalidTargetGroup(targetGroups, Option.None<UnlimitedState>()).Some())
            : ValidateTargetGroupForNotActivated(groups, loggedIn)
    );

    private static Option<PushRejection> ValidateTargetGroupForNotActivated(UnlimitedState[] targetGroups, Option<bool> loggedIn) => IsMessageForNewUsers(targetGroups, loggedIn)
        ? Option.None<PushRejection>()
        : PushRejection.InvalidTargetGroup(targetGroups, Option.None<UnlimitedState>()).Some();

    private static bool IsMessageForNewUsers(UnlimitedState[] targetGroups, Option<bool> loggedIn)
    {
        if (targetGroups == null)
            throw new ArgumentNullException(nameof(targetGroups));

        // Example: groups containing None with LoggedIn unset pass; the same groups with LoggedIn
        // set to false are rejected here before ValidateLoggedIn ever runs.
        return !loggedIn.HasValue && targetGroups.Contains(UnlimitedState.None);
    }

    /// <summary>
    /// Older protocols are accepted as well; only versions above OpenInAppUrl (2) are rejected.
    /// </summary>
    private static Option<PushRejection> ValidateVersion(PushProtocol protocol) => protocol <= SupportedPushProtocol
        ? Option.None<PushRejection>()
        : PushRejection.InvalidProtocolVersion(protocol, SupportedPushProtocol).Some();
}
