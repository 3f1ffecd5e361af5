/*
 * Maps a skip forward or back by a time span onto a list of numbered audio files. It returns the
 * file to land in and the whole-second offset within it. Both methods first try the current file,
 * then walk neighbouring files in number order, subtracting each length until the remainder fits.
 * If it never fits, they clamp to the last or first file in list order.
 */
using Ralmetra.Core.AudioPlayer.Model;

namespace Ralmetra.Core.AudioPlayer.Extensions;

public static class AudioListModelExtensions
{
    public static (IAudioFileModel, int) AdvanceBy(this IAudioListModel audioList, TimeSpan period)
    {
        if (audioList is null)
        {
            throw new ArgumentNullException(nameof(audioList));
        }

        if (!audioList.AudioFiles.Any())
        {
            throw new ArgumentException("audio list must contain audio files");
        }

        // Gives the seconds that spill past the end of the current file, with fractional seconds
        // truncated. For example, skipping 30 s with 20 s left gives 10, which is carried into
        // later files.
        var result = (int)period.TotalSeconds - audioList.CurrentAudioFile.LeftToPlay;
        if (result <= 0)
        {
            return (audioList.CurrentAudioFile, audioList.CurrentAudioFile.CurrentPosition + (int)period.TotalSeconds);
        }

        // Only files numbered above the current one are walked, lowest number first.
        foreach (var audioFileModel in audioList.AudioFiles.Where(x => x.Number > audioList.CurrentAudioFile.Number).OrderBy(x => x.Number))
        {
            if (result <= audioFileModel.LengthInSeconds)
            {
                return (audioFileModel, result);
            }

            result -= audioFileModel.LengthInSeconds;
        }

        // Overshooting every later file lands at the end of the last file in list order.
        var lastFile = audioList.AudioFiles.Last();
        return (lastFile, lastFile.LengthInSeconds);
    }

    public static (IAudioFileModel, int) RewindBy(this IAudioListModel audioList, TimeSpan period)
    {
        if (audioList is null)
        {
            throw new ArgumentNullException(nameof(audioList));
        }

        if (!audioList.AudioFiles.Any())
        {
            throw new ArgumentException("audio list must contain audio files");
        }

        // Gives the seconds still to rewind before the current file's start. For example, 30 s
        // back from position 10 leaves 20, so a previous 100 s file yields position 80.
        var result = (int)period.TotalSeconds - audioList.CurrentAudioFile.CurrentPosition;
        if (result <= 0)
        {
            return (audioList.CurrentAudioFile, audioList.CurrentAudioFile.CurrentPosition - (int)period.TotalSeconds);
        }

        foreach (var audioFileModel in audioList.AudioFiles.Where(x => x.Number < audioList.CurrentAudioFile.Number).OrderByDescending(x => x.Number))
        {
            if (result <= audioFileModel.LengthInSeconds)
            {
                return (audioFileModel, audioFileModel.LengthInSeconds - result);
            }

            result -= audioFileModel.LengthInSeconds;
        }

        // Rewinding past every earlier file lands at 0 in the first file in list order.
        var lastFile = audioList.AudioFiles.First();
        return (lastFile, 0);
    }
}
