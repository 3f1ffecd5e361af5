using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
    /// <summary>
    /// Packet types of the catalogue responses, as ResponseFactory reads them.
    /// </summary>
    public static class CatalogueResponsesTypes
    {
        public const short DETAILED_ITEM_RESPONSE = (short)Commands.CATALOGUE_NEW_LITE_ITEM;
        public const short BUY_ACK_RESPONSE = (short)Commands.CATALOGUE_NEW_DOWNLOAD_GET;
        public const short BUY_STATUS_RESPONSE = (short)Commands.CATALOGUE_NEW_DOWNLOAD_POST;
        public const short DETAILED_PAPER_RESPONSE = (short)Commands.CATALOGUE_NEW_LITE_PAPER;
        public const short ARCHIVE_CONTENT_RESPONSE = (short)Commands.CATALOGUE_NEW_ARCHIVE_ISSUES;
        public const short ACCOUNT_INFO_RESPONSE = (short)Commands.CATALOGUE_NEW_ACCOUNT_INFO;
        public const short GET_AUDIO = (short)Commands.CATALOGUE_GET_AUDIO;
        public const short AVAILABLE_AUDIO_RESPONSE = (short)Commands.CATALOGUE_GET_AVAILABLE_VOICES;
        public const short GET_AUDIO_TOC_RESPONSE = (short)Commands.CATALOGUE_GET_AUDIO_TOC;
        public const short GET_TTS_RESPONSE = (short)Commands.CATALOGUE_GET_TTS_REQUEST;
        public const short DELETE_ACCOUNT_RESPONSE = (short)Commands.DELETE_ACCOUNT_OK;
    }
}
