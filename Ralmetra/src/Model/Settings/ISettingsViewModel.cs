using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Model.Settings
{
    /// <summary>
    /// View model of the settings screen (SettingsActivity).
    /// </summary>
    public interface ISettingsViewModel : IRxViewModel
    {
    }
}
