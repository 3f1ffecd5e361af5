using System.ComponentModel;
using System.Runtime.CompilerServices;
using Optional;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>
    /// A book in the books selection window: picking it (IsSelected) sends it to the Kindle,
    /// unpicking a book on the device removes it.
    /// </summary>
    public class BookViewModel : IReadOnlyBookViewModel
    {
        private bool _isSelected;
        private Option<string> _coverPath;

        public BookViewModel(long id, string title, string author, DeviceBookStatus deviceStatus)
        {
            Id = id;
            Title = title.SomeNotNull();
            Author = author.SomeNotNull();
            DeviceStatus = deviceStatus;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public long Id { get; }
        public Option<string> Title { get; }
        public Option<string> Author { get; }
        public DeviceBookStatus DeviceStatus { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value, nameof(CanShowOpacity));
        }

        public Option<string> CoverPath
        {
            get => _coverPath;
            set => Set(ref _coverPath, value);
        }

        public bool CanShowOpacity => IsSelected || DeviceStatus == DeviceBookStatus.InPreparing;

        private void Set<T>(ref T field, T value, string alsoChanged = null, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (alsoChanged != null)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(alsoChanged));
        }
    }
}
