using System;
using Prism.Mvvm;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Shelf.Kindle.Publication
{
    /// <summary>
    /// A book of the Kindle shelf. Selected means "to be on the Kindle": a book already on the
    /// device starts selected, a new one not; synchronizing sends the selected books that are not
    /// on the device and removes the unselected ones that are. A book still being prepared on the
    /// server cannot be chosen.
    /// </summary>
    public class KindlePublicationModel : BindableBase, IKindlePublicationModel
    {
        private bool _isSelected;

        public KindlePublicationModel(IKindlePublication publication)
        {
            Publication = publication ?? throw new ArgumentNullException(nameof(publication));
            _isSelected = IsLoadedOnDevice;
        }

        public IKindlePublication Publication { get; }

        public string Author => Publication.Author;

        public string Title => Publication.Title;

        public string CoverUrl => Publication.CoverUrl.ValueOr(string.Empty);

        public bool IsSelected => _isSelected;

        public bool IsNew => Publication.DeviceStatus == KindleDevicePublicationStatus.New;

        public bool IsLoadedOnDevice => Publication.DeviceStatus is KindleDevicePublicationStatus.LoadedOnDevice or KindleDevicePublicationStatus.PublicationAtDevice;

        public bool IsPreparing => Publication.DeviceStatus == KindleDevicePublicationStatus.InPreparing;

        public bool CanToggleSelection => !IsPreparing && !HasError;

        public bool HasError => Publication.DeviceStatus == KindleDevicePublicationStatus.NotReadyToSync;

        public bool ShowTransparentCover => !IsSelected;

        public KindlePublicationModelState State => HasError
            ? KindlePublicationModelState.Error
            : IsSelected ? KindlePublicationModelState.Selected : KindlePublicationModelState.NotSelected;

        public bool ShowStateInfo => IsNew || IsPreparing || HasError;

        public void OnCoverDownloaded() => RaisePropertyChanged(nameof(CoverUrl));

        public void UpdateSelection(bool isSelected)
        {
            if (SetProperty(ref _isSelected, isSelected, nameof(IsSelected)))
            {
                RaisePropertyChanged(nameof(State));
                RaisePropertyChanged(nameof(ShowTransparentCover));
            }
        }

        public void RequestToggleSelection()
        {
            if (CanToggleSelection)
            {
                UpdateSelection(!IsSelected);
            }
        }
    }
}
