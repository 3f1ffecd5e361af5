/*
 * Table of contents logic for audio: item models for a document, saving core AudioTocItem metadata
 * with an optional epub id and an index flag, file models for playback, and a total of seconds
 * from a given index.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Model;
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.AudioPlayer.TableOfContent
{
    public interface IAudioTocService
    {
        IObservable<IEnumerable<IAudioTocItemModel>> GetAudioToc(IVersionInfo doc);
        IObservable<Unit> SaveMeta(long audioId, IEnumerable<AudioTocItem> tocs, long? epubId = null, bool useIndex = false);
        IEnumerable<IAudioFileModel> GetAudioTocFiles(IVersionInfo audioInfo);
        int GetTotalSecondsOfTocsWithHigherOrEqualIndex(long audioId, int index);
    }
}
