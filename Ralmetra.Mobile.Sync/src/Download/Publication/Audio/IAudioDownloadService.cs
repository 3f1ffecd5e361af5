using Optional;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio;

public interface IAudioDownloadService : IReactiveDownloadService<AudioDownloadError, AudioFileDownloadItem>
{
    /// <summary>
    /// None when no audiobook is being downloaded.
    /// </summary>
    public Option<Guid> DownloadingAudioId { get; }
    Option<int> CurrentDownloadingChapterNumber { get; }

    bool IsDownloadingPublication(Guid localId);

    void DownloadAudiobookFromLastPosition(Guid localId);

    /// <summary>
    /// The same request can be made by local id or by remote id.
    /// </summary>
    void DownloadAudiobook(Guid localId, int chapterIndex);

    void DownloadAudiobook(long audioRemoteId, int chapterIndex);

    /// <summary>
    /// Both take a chapter index; DownloadAllChapters starts at it, DownloadSingleChapter fetches
    /// only that chapter.
    /// </summary>
    void DownloadAllChapters(Guid audiobookLocalId, int chapterIndex);

    void DownloadSingleChapter(Guid audiobookLocalId, int chapterIndex);

    /// <summary>
    /// force is off by default.
    /// </summary>
    Task StopDownload(bool force = false);

    Task StopDownload(Guid audiobookLocalId);

    /// <summary>
    /// Stops every audiobook download except the given one.
    /// </summary>
    Task StopDownloadOtherThan(Guid localId);

    /// <summary>
    /// Stops downloading a chapter defined in <see cref="AudioChapter.LocalId" />; 
    /// If there is a single (only one chapter) request in queue or the chapter starts with request containing audio id, the whole publication processing is stopped
    /// </summary>
    /// <param name="audioChapterLocalId">Local id of a chapter</param>
    Task StopDownloadChapter(Guid audioChapterLocalId);
    
    IObservable<DownloadingQueueState> DownloadQueueStateStream { get; }

    /// <summary>
    /// Returns if <see cref="DownloadQueueStateStream"/> has any elements 
    /// </summary>
    /// <returns></returns>
    bool IsDownloadListEmpty();
}
