/*
 * Two-state result type that both TTS generation request methods emit through their observables.
 */
namespace Ralmetra.Mobile.AudioPlayer.AudioContent
{
    public enum GenerteTtsResult
    {
        InProgress, 
        IsReadyToDownload
    }
}
