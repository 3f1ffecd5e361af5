/*
 * Declares a reactive model for a collection of audio files with title, author and cover data, and
 * a read-only current file. It also holds paired checks and getters for the next and previous
 * file, a way to switch files and the decoder service for opening them.
 */
using System.Collections.Generic;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;

namespace Ralmetra.Core.AudioPlayer.Model
{
    public interface IAudioListModel : IBaseModel, IReactiveObject
    {
        IEnumerable<IAudioFileModel> AudioFiles { get; set; }

        IAudioFileModel CurrentAudioFile { get; }

        string Title { get; set; }

        string Author { get; set; }

        string CoverUrl { get; set; }

        bool HasCover { get; set; }

        long Id { get; }

        long AudioId { get; }

        bool HasNextFile();

        IAudioFileModel GetNextFile();

        bool HasPreviousFile();

        IAudioFileModel GetPreviousFile();

        IAudioDecoderService DecoderService { get; }

        void ChangeAudioFile(IAudioFileModel audioFileModel);
    }
}
