/*
 * Lists the switches that control what is synchronised, whether sync runs automatically and over
 * GSM, and which content types download lazily.
 */
namespace Ralmetra.Reader.Db.Configuration
{
    public interface ISyncSettings
    {
        bool SyncFacebook { get; set; }

        bool SyncShelves { get; set; }

        bool SyncDocumentsMeta { get; set; }

        bool SyncTimeData { get; set; }

        bool SyncAuto { get; set; }

        bool SyncAutoWithGsm { get; set; }

        GsmDownloadSetting GsmDownload { get; set; }

        bool LazyEpubDownload { get; set; }

        bool LazyMobiDownload { get; set; }

        bool LazyPdfDownload { get; set; }

        bool LazyAudioDownload { get; set; }

        /// <summary>
        /// Read-only, unlike the other lazy download flags.
        /// </summary>
        bool LazyCatalogueDownload { get; }
    }

    public enum GsmDownloadSetting
    {
        Always,
        Ask,
        Never,
        /// <summary>
        /// ASK_USER is an alias of Ask, so the two hold the same value and compare equal.
        /// </summary>
        ASK_USER = Ask,
    }
}
