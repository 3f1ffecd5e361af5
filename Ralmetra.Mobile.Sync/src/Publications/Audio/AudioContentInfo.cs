namespace Ralmetra.Mobile.Sync.Publications.Audio;

/// <summary>What the player shows the user about an audiobook's audio content.</summary>
public enum AudioContentInfoToDisplay
{
    None,
    LectorUpdateAvailable
}

/// <summary>
/// The audio content of a publication as the player learns it from the audio content service:
/// what, if anything, it has to tell the user (a lector version that replaces the synthesised one).
/// </summary>
public sealed class AudioContentInfo
{
    private AudioContentInfo(AudioContentInfoToDisplay contentToDisplay)
    {
        ContentToDisplay = contentToDisplay;
    }

    public AudioContentInfoToDisplay ContentToDisplay { get; }

    /// <summary>The lector voice the notice is about (empty when there is none).</summary>
    public System.Guid AudioVoiceId { get; private set; }

    public long AudiobookRemoteId { get; private set; }

    /// <summary>A lector version of the audiobook the user can switch to.</summary>
    public static AudioContentInfo LectorUpdate(System.Guid audioVoiceId, long audiobookRemoteId) =>
        new AudioContentInfo(AudioContentInfoToDisplay.LectorUpdateAvailable) { AudioVoiceId = audioVoiceId, AudiobookRemoteId = audiobookRemoteId };

    /// <summary>Nothing to tell the user.</summary>
    public static AudioContentInfo NoContentInfo() => new AudioContentInfo(AudioContentInfoToDisplay.None);
}
