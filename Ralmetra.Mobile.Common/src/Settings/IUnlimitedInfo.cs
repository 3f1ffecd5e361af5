/*
 * Unlimited state, exposing only whether audio can be accessed.
 */
namespace Ralmetra.Mobile.Common.Settings
{
    public interface IUnlimitedInfo
    {
        bool CanAccessAudio
        {
            get;
        }
    }
}
