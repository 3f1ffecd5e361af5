namespace Ralmetra.Core.Comm
{
    /// <summary>
    /// No explicit values are set, so members number from 0 in order; inserting one renumbers
    /// everything after it.
    /// </summary>
    public enum SyncState
    {
        NOT_STARTED							,
        PLUGIN_CUSTOM_SYNC					,
        CHECKING_UPDATER_UPDATES			,
        INSTALLING_UPDATER_UPDATES			,
        CHECKING_CORE_UPDATES				,
        CORE_UPDATE_AVAILABLE				,
        CORE_UPDATE_DOWNLOADED				,
        CORE_UPDATE_INSTALLED				,
        CONNECTING							,
        LOGING_IN							,
        NO_WIFI_CONNECTION					,
        FETCHING_LIST						,
        LIST_FETCHED						,
        DOWNLOADING_DEPENDENCY				,
        DOWNLOADING_DOC						,
        DOWNLOADED_DOC						,
        LOGING_OUT							,
        ITEM_DOWNLOAD_FAILED				,
        CANCELLING							,
        CUSTOM_SYNC_FETCHING_LIST			,
        CUSTOM_SYNC_EXPORTING				,
        CUSTOM_SYNC_IMPORTING				,
        SUCCESS								,
        CANCELLED							,
        ENDED_WITH_ERRORS					,
        FILE_DOWNLOAD_START					,
        FILE_DOWNLOAD_PROGRESS				,
        FILE_DOWNLOAD_CANCELLED				,
        FILE_DOWNLOAD_FAILED				,
        FILE_DOWNLOADED,
        // States the reader engine's sync handler (018) follows.
        Client_Begin,
        Client_SendingDocuments_Delete,
        Client_SendingDocuments_Error,
        Solved
    }
}
