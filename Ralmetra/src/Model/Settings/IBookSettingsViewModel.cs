using Ralmetra.Mobile.UI.ViewModel;

namespace Ralmetra.Model.Settings
{
    /// <summary>
    /// View model of the e-book settings page.
    /// </summary>
    public interface IBookSettingsViewModel : IRxViewModel
    {
    }
}
