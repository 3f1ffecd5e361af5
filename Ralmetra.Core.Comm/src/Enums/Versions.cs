namespace Ralmetra.Core.Comm.Enums
{
    public enum Versions
    {
        /// <summary>
        /// These numbers travel as the "protocol" integer in download links, so they must stay
        /// fixed.
        /// </summary>
        PRIMAL = 1, //mandatory for all
        VERSION_2 = 2,
        VERSION_3 = 3,
        VERSION_4 = 4, //sync list request bug, payment confirmation point addition
        VERSION_5_DRM_SERVICES = 5, //integration with DRM server
        VERSION_6_HASH_CHECK = 6,
        VERSION_7_PART_DOWNLOAD = 7,
        VERSION_8_UNLIMITED = 8,
        VERSION_9_EXT_AUTH = 9, //no rep id, random device code, use newest email password
        VERSION_10_WORD_LIMITED_PACKETS = 10, //additional clean account
        VERSION_11_NO_WORD_AUTO_PURCHASE = 11, //additional clean account
        VERSION_12_AUDIO_SUPPORT = 12, //immediate audio purchase
        VERSION_13_URL_CONTENT = 13, //content in link
        VERSION_14_SYNC_OPTIMIZATION = 14,
        VERSION_15_STREAMED_DOWNLOAD = 15,
        /// <summary>
        /// 16 is a fixed protocol number kept for client compatibility, so it cannot be reused.
        /// </summary>
        VERSION_16_RALMETRA_3 = 16, //fake version number for version 3.x of Ralmetra Reader - used to keep compatibility with apple client (support long texts)
        VERSION_17_AUTO_DEVICE_SWAP = 17,
        VERSION_18_MOBI_KF8 = 18, //changes related with support of KF8 format for MOBI files
        VERSION_19_DICT_SYNC_ITEMS = 19, //changes related with separate info about package and dictionaries
        VERSION_20_PERMANENT_TAKEDOWN = 20, //rejected books added to sync

        VERSION_8_UNLIMITED_LOAD = VERSION_8_UNLIMITED,
        VERSION_12_UNLIMITED_SYNCHROBOOK = VERSION_12_AUDIO_SUPPORT,
        VERSION_13_URL_DOCS4LOAD = VERSION_13_URL_CONTENT,
        VERSION_14_COVERS_IN_DOCLIST = VERSION_14_SYNC_OPTIMIZATION,
        VERSION_15_STREAMED_DL = VERSION_15_STREAMED_DOWNLOAD,
        VERSION_16_BOOKMARK_SYNC = VERSION_16_RALMETRA_3,
        VERSION_17_AUTO_DEV_SWAP = VERSION_17_AUTO_DEVICE_SWAP,
        VERSION_19_SYNC_ITEMS_DICT = VERSION_19_DICT_SYNC_ITEMS,

        V1 = PRIMAL, V2 = VERSION_2, V3 = VERSION_3, V4 = VERSION_4, V5 = VERSION_5_DRM_SERVICES,
        V6 = VERSION_6_HASH_CHECK, V7 = VERSION_7_PART_DOWNLOAD, V8 = VERSION_8_UNLIMITED,
        V9 = VERSION_9_EXT_AUTH, V10 = VERSION_10_WORD_LIMITED_PACKETS, V11 = VERSION_11_NO_WORD_AUTO_PURCHASE,
        V12 = VERSION_12_AUDIO_SUPPORT, V13 = VERSION_13_URL_CONTENT, V14 = VERSION_14_SYNC_OPTIMIZATION,
        V15 = VERSION_15_STREAMED_DOWNLOAD, V16 = VERSION_16_RALMETRA_3, V17 = VERSION_17_AUTO_DEVICE_SWAP,
        V18 = VERSION_18_MOBI_KF8, V19 = VERSION_19_DICT_SYNC_ITEMS, V20 = VERSION_20_PERMANENT_TAKEDOWN
    }
}
