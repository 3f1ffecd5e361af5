/*
 * Immutable description of a sign-in request: the required source view, an optional redirect URL,
 * target view and title, and whether to resolve the user, with value equality over all five.
 */
using System;
using Optional;

namespace Ralmetra.Mobile.Sync;

public class SignInData
{
    private const int HashFactor = 397;

    /// <summary>
    /// The shortest form chains through the private constructor, leaving redirect URL, target view
    /// and title as None.
    /// </summary>
    public SignInData(string sourceView, bool resolveUser = true) : this(sourceView, Option.None<string>(),resolveUser)
    {
    }

    private SignInData(string sourceView, Option<string> redirectUrl, bool resolveUser = true) : this(sourceView, redirectUrl, Option.None<string>(), Option.None<string>(),resolveUser)
    {
    }

    public SignInData(string sourceView, Option<string> redirectUrl, Option<string> targetView,
        Option<string> targetViewTitle, bool resolveUser = true)
    {
        // SourceView is never null after construction, which GetHashCode relies on when it calls
        // SourceView.GetHashCode without a null check.
        SourceView = sourceView ?? throw new ArgumentNullException(nameof(sourceView));
        RedirectUrl = redirectUrl;
        TargetView = targetView;
        TargetViewTitle = targetViewTitle;
        ResolveUser = resolveUser;
    }

    public string SourceView { get; }
    public Option<string> RedirectUrl { get; }
    public Option<string> TargetView { get; }
    public Option<string> TargetViewTitle { get; }
    public bool ResolveUser { get; }

    private bool Equals(SignInData other)
    {
        // Option fields compare by content, so two None values are equal, and two Some values are
        // equal when their strings are.
        return string.Equals(SourceView, other.SourceView) && RedirectUrl.Equals(other.RedirectUrl) && TargetView.Equals(other.TargetView) && TargetViewTitle.Equals(other.TargetViewTitle) && ResolveUser.Equals(other.ResolveUser);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        return obj is SignInData data && Equals(data);
    }

    public override int GetHashCode()
    {
        var hashCode = SourceView.GetHashCode();
        hashCode = (hashCode * HashFactor) ^ RedirectUrl.GetHashCode();
        hashCode = (hashCode * HashFactor) ^ TargetView.GetHashCode();
        hashCode = (hashCode * HashFactor) ^ TargetViewTitle.GetHashCode();
        hashCode = (hashCode * HashFactor) ^ ResolveUser.GetHashCode();
        return hashCode;
    }
}
