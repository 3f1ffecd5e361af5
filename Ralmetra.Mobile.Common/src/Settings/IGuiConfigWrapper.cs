/*
 * Holds the setting to restore from trash without a prompt.
 */
namespace Ralmetra.Mobile.Common.Settings
{
    public interface IGuiConfigWrapper
    {
        bool RestoreFromTrashWithoutPrompt
        {
            get;
            set;
        }
    }
}
