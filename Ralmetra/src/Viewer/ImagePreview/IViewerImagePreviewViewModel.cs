using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace Ralmetra.Viewer.ImagePreview
{
    /// <summary>
    /// Full-screen preview of a book image.
    /// </summary>
    public interface IViewerImagePreviewViewModel : INotifyPropertyChanged
    {
        ICommand GoBackCommand { get; }
        StreamImageSource ImageSource { get; }
        bool IsVisible { get; }
        /// <summary>
        /// Takes the image file path and makes the preview visible.
        /// </summary>
        void ShowImage(string path);
    }
}
