/*
 * Playback service extended with book positions. It exposes an owner id for position requests and
 * the current audio, document and encoded document positions, each as an Option.
 * InitializeBooksInfo pairs a document with an audiobook and reports either success or an
 * exception. Playback can start from either kind of position. Further calls save the position,
 * stop and clear, sync audio to the document, pause and sync, check readiness and drop audio
 * focus.
 */
using System.Reactive;
using Ralmetra.Core.Epub;
using Optional;
using AudioPosition = Ralmetra.Core.Audio.AudioPosition;

namespace Ralmetra.Player;

public interface IRalmetraPlaybackService : IPlaybackService
{
    Guid BookPositionRequestOwnerId { get; }

    Option<AudioPosition> CurrentAudioPosition { get; }
    
    Option<EpubPosition> CurrentDocumentPosition { get; }
    
    Option<long> EncodedDocumentPosition { get; }
   
    IObservable<Option<Unit, Exception>> InitializeBooksInfo(Guid documentId, Guid audiobookId);

    public void PlayFromAudioPosition(AudioPosition audioPosition);

    public void PlayFromDocumentPosition(EpubPosition documentPosition);

    public void SaveAudioPosition();

    public void StopAndClearPosition();

    public void SyncAudioToDocument();

    public void PauseAndSync();

    public bool IsAudioReadyToPlay();

    void DropAudioFocus();
}
