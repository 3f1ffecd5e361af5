/*
 * Declares viewer back and settings-popup navigation, and raises property change notifications so
 * bindings can follow CanGoBack.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.UI;

public interface IViewerNavigationService : INotifyPropertyChanged
{
    bool CanGoBack { get; }
    Task GoBackAsync();
    Task NavigateToSettingsPopupAsync();

    /// <summary>
    /// The create and destroy hooks bracket the viewer's lifetime.
    /// </summary>
    void OnCreateViewer();
    void OnDestroyViewer();
}
