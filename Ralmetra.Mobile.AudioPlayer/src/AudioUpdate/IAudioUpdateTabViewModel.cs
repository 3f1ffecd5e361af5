/*
 * View-model contract for a tab presenting an available audio update: the update record and
 * details, lector name and length, a fragment playback toggle with its playing state, and an
 * update command, plus RequestAudioUpdateStream for observers.
 */
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;
using System;
using System.Reactive;
using System.Windows.Input;

namespace Ralmetra.Mobile.AudioPlayer.AudioUpdate
{
    public interface IAudioUpdateTabViewModel : IBaseModel
    {
        AudioContentDto AudioContent { get; }
        ItemDetails UpdateDetails { get; }
        string LectorName { get; }
        bool HasAudioFragment { get; }
        string Length { get; }
        ICommand ToggleFragmentPlaybackCommand { get; }
        ICommand UpdateAudioCommand { get; }
        IObservable<Unit> RequestAudioUpdateStream { get; }
        bool IsPlaying { get; }
        /// <summary>
        /// The only method here; every other member is a read-only property.
        /// </summary>
        void ClearPlayback();
    }
}
