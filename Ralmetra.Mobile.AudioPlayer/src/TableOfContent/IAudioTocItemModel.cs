/*
 * One row in the audio contents list: wraps an AudioTocDto with id, file index, title, duration
 * and download state, and takes AudioFileNotification updates through UpdateState.
 */
using Ralmetra.Mobile.AudioPlayer.Notification;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;
using System.Windows.Input;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public interface IAudioTocItemModel : IBaseModel
    {
        AudioTocDto Dto { get; }
        long Id { get; }
        int FileIndex { get; }
        string Title { get; }
        string Duration { get; }
        int DownloadProgress { get; }
        bool IsDownloaded { get; }
        /// <summary>
        /// IsInDownloadQueue and IsPlayed are settable, while DownloadProgress and IsDownloaded are
        /// read-only.
        /// </summary>
        bool IsInDownloadQueue { get; set; }
        bool IsPlayed { get; set; }
        ICommand StartActionCommand { get; }
        string ProgressInfo { get; }
        void UpdateState(AudioFileNotification stateInfo);
    }
}
