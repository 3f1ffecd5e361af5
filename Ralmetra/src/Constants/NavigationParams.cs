/*
 * Keys for parameters passed in navigation between screens. Each value is the text key, and in all
 * but one case it equals the constant's name. Keys that differ only in text still have to stay
 * unique, since two constants with the same string would read the same entry.
 */
namespace Ralmetra.Constants;

public static class NavigationParams
{
    public const string CatalogueUrl = "CatalogueUrl";

    public const string DontSyncOnOpen = "DontSyncOnOpen";

    public const string DontSyncValidUntil = "DontSyncValidUntil";

    public const string EpubPath = "EpubPath";
    
    public const string LocalEbookId = "LocalEbookId";

    /// <summary>
    /// The key text is AudiobookId, so this value is looked up under that string.
    /// </summary>
    public const string LocalPublicationId = "AudiobookId";

    public const string LocalSampleId = "LocalSampleId";

    public const string AskForDownloadOnGsm = "AskForDownloadOnGsm";

    public const string AudioSampleUrl = "AudioSampleUrl";

    public const string AudioCoverUrl = "AudioCoverUrl";

    public const string AudioSampleTitle = "AudioSampleTitle";

    /// <summary>
    /// Remote ids travel under their own keys, apart from the local ids above.
    /// </summary>
    public const string RemoteEbookId = "RemoteEbookId";

    public const string RemoteAudiobookId = "RemoteAudiobookId";

    /// <summary>
    /// Paired with OpenEbookFromAudioFailed below, under separate keys.
    /// </summary>
    public const string OpenEbookFromAudio = "OpenEbookFromAudio";

    public const string OpenEbookFromAudioFailed = "OpenEbookFromAudioFailed";

    public const string OpenPlayerOnFailure = "OpenPlayerOnFailure";

    public const string OpenReaderOnFailure = "OpenReaderOnFailure";

    public const string SignInOption = "SignInOption";

    public const string ConfigureKindle = "ConfigureKindle";

    public const string ChoosePresentationMode = "ChoosePresentationMode";
}
