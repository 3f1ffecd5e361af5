using System.ComponentModel;
using Optional;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>
    /// Read-only face of a book view model for the grid backends (bindings see no setters);
    /// changes of the wrapped model are passed on with this object as sender.
    /// </summary>
    public class ReadOnlyBookViewModel : IReadOnlyBookViewModel
    {
        private readonly IReadOnlyBookViewModel _model;

        public ReadOnlyBookViewModel(IReadOnlyBookViewModel model)
        {
            _model = model;
            _model.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public long Id => _model.Id;
        public Option<string> Title => _model.Title;
        public Option<string> Author => _model.Author;
        public Option<string> CoverPath => _model.CoverPath;
        public DeviceBookStatus DeviceStatus => _model.DeviceStatus;
        public bool IsSelected => _model.IsSelected;
        public bool CanShowOpacity => _model.CanShowOpacity;
    }
}
