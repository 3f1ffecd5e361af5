/*
 * Declares one publication tile on the device shelf: the stored publication, its display text,
 * cover address and flags for selection, new, on-device, preparing and error states. Selection has
 * two entry points. UpdateSelection receives an explicit value from outside, while
 * RequestToggleSelection takes none and leaves the outcome to the model; CanToggleSelection says
 * whether a toggle is allowed.
 */
using System.ComponentModel;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Shelf.Kindle.Publication
{
    public interface IKindlePublicationModel : INotifyPropertyChanged
    {
        IKindlePublication Publication { get; }
        string Author { get; }
        string Title { get; }
        string CoverUrl { get; }
        bool IsSelected { get; }
        bool IsNew { get; }
        bool IsLoadedOnDevice { get; }
        bool IsPreparing { get; }
        bool CanToggleSelection { get; }
        bool HasError { get; }
        bool ShowTransparentCover { get; }
        KindlePublicationModelState State { get; }
        bool ShowStateInfo { get; }
        void OnCoverDownloaded();
        void UpdateSelection(bool isSelected);
        void RequestToggleSelection();
    }
}
