/*
 * Exposes a settable current font whose changes can be observed through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Ralmetra.Viewer.Font
{
    public interface IViewerFontSettings : INotifyPropertyChanged
    {
        ViewerFont CurrentFont { get; set; }
    }
}
