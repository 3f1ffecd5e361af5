/*
 * Outcome of a TTS generation request: still in progress, or ready to download.
 */
namespace Ralmetra.Mobile.Sync.Publications.Audio;

public enum GenerateTtsResult
{
    InProgress,
    IsReadyToDownload
}
