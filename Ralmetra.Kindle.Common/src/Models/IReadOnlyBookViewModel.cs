using System.ComponentModel;
using Optional;

namespace Ralmetra.Kindle.Common.Models
{
    /// <summary>
    /// A book as the cover grid shows it; PropertyChanged tells about IsSelected and CoverPath.
    /// </summary>
    public interface IReadOnlyBookViewModel : INotifyPropertyChanged
    {
        long Id { get; }
        Option<string> Title { get; }
        Option<string> Author { get; }
        Option<string> CoverPath { get; }
        DeviceBookStatus DeviceStatus { get; }
        bool IsSelected { get; }

        /// <summary>The cover is fogged while the book is picked for the Kindle or being prepared.</summary>
        bool CanShowOpacity { get; }
    }
}
