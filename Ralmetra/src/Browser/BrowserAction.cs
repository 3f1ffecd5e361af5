/*
 * Actions that choose what a browser view opens; values are numbered in declaration order, so
 * reordering them changes their numbers.
 */
namespace Ralmetra.Browser;

public enum BrowserAction
{
    ForgetPassword,
    Regulations,
    PrivacyPolicy,
    SoftwareLicenses,
    ViewExternalUrl,
    Subscription,
    ChangeSubscription,
    ConnectKindleInstructions,
    SerialNumberKindleInstructions,
}
