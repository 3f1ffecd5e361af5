/*
 * Declares the bindable download status of an item: a state, an error flag, and a progress value
 * with a flag for showing it.
 */
using System.ComponentModel;
using Ralmetra.Mobile.Common;

namespace Ralmetra.Shelf.Publication
{
    public interface IDownloadableModel : INotifyPropertyChanged
    {
        DownloadableModelState State { get; }
        bool HasError { get; }
        bool ShowDownloadProgress { get; }
        int DownloadProgress { get; }
    }
}
