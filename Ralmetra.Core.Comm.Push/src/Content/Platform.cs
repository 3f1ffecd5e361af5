/*
 * Numeric codes for push actions and locales; the values are explicit, so renumbering would change
 * serialized data.
 */
namespace Ralmetra.Core.Comm.Push.Content
{
    public enum PushAction
    {
        MainScreen = 0,
        PurchaseSubscription = 1,
        BookDetails = 2,
        OpenUrl = 3,
        RunSync = 4,
        OpenInAppUrl = 5,
    }

    public enum PushLocale
    {
        Any = 0,
        Pl = 1,
        De = 2,
        Cn = 3
    }
}
