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

    /// <summary>Nothing to tell the user.</summary>
    public static AudioContentInfo NoContentInfo() => new AudioContentInfo(AudioContentInfoToDisplay.None);
}
