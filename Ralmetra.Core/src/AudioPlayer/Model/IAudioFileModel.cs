/*
 * Declares a reactive audio file model: its number, local path, length, current and remaining
 * position, title and readiness. AdvanceBy and DeclineBy each take a TimeSpan.
 */
using System;
using Ralmetra.Mobile.UI.Model;
using ReactiveUI;

namespace Ralmetra.Core.AudioPlayer.Model
{
    public interface IAudioFileModel : IBaseModel, IReactiveObject
    {
        int Number { get; set; }

        string LocalFilePath { get; set; }

        int LengthInSeconds { get; set; }

        int CurrentPosition { get; set; }

        int LeftToPlay { get; set; }

        string Title { get; set; }

        bool IsReadyToPlayback { get; set; }

        void AdvanceBy(TimeSpan time);

        void DeclineBy(TimeSpan time);
    }
}
