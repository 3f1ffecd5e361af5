using Prism.Mvvm;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// One reading mode offered on the main reader settings page; the mode in use is selected.
    /// </summary>
    public class ReaderModeModel : BindableBase
    {
        private bool _isSelected;

        public ReaderModeModel(ViewerMode readerMode, bool isSelected)
        {
            ReaderMode = readerMode;
            _isSelected = isSelected;
        }

        public ViewerMode ReaderMode { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
