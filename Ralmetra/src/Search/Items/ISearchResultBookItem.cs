/*
 * Describes a book result with author, title, cover URL and image source, audio and ebook flags,
 * and a transparent-cover flag. Local and remote variants extend it.
 */
using System.ComponentModel;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultBookItem : ISearchItem, INotifyPropertyChanged
    {
        string Author { get; }
        string Title { get; }
        string CoverUrl { get; }
        Microsoft.Maui.Controls.ImageSource CoverImageSource { get; }
        bool IsAudio { get; }
        bool IsEbook { get; }
        bool ShowTransparentCover { get; }
    }
}
