/*
 * Declares what a publication cover needs to render: remote id, cover address, audio and ebook
 * format badges, downloaded-content flags and reading progress. These sit on top of the download
 * status from IDownloadableModel.
 */
using System.ComponentModel;
namespace Ralmetra.Shelf.Publication
{
    public interface IPublicationCoverModel: IDownloadableModel, INotifyPropertyChanged
    {
        long PublicationRemoteId { get; }
        bool ShowAudioFormat { get; }
        bool ShowEbookFormat { get; }
        bool ShowTransparentCover { get; }
        string CoverUrl { get; }
        bool ShowStateInfo { get; }

        bool HasAudioContentDownloaded { get; }
        bool HasEbookContentDownloaded { get; }
        int ReadingProgress { get; }
    }
}
