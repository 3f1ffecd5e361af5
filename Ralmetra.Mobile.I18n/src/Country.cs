/*
 * Enumerates the supported countries; Unknown is zero, the default value.
 */
namespace Ralmetra.Mobile.I18n
{
    public enum Country
    {
        Unknown = 0,
        Poland,
        Germany
    }
}
