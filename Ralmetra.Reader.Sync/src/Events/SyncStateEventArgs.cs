using System;
using Ralmetra.Core.Comm;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    /// <summary>
    /// A state the sync manager passed through, its overall progress in percent and, for Failed,
    /// the error. The states that carry data have the subclasses below.
    /// </summary>
    public class SyncStateEventArgs : EventArgs
    {
        public SyncState currentState;
        public int progress;
        public Exception error;
    }

    /// <summary>
    /// DoneloadItem: the sync record of the document that was downloaded.
    /// </summary>
    public class DownloadDoneEventArgs : SyncStateEventArgs
    {
        public SyncItemInfo DownloadInfo;
    }

    /// <summary>
    /// Connected: the server the connection goes to.
    /// </summary>
    public class SyncConnectionEventArgs : SyncStateEventArgs
    {
        public string server;
    }

    /// <summary>
    /// PrepareItemsDoneload: how many documents this sync downloads.
    /// </summary>
    public class DocListEventArgs : SyncStateEventArgs
    {
        public int docCount;
    }

    /// <summary>
    /// DownloadInfo: the document whose download starts and its size in bytes.
    /// </summary>
    public class DocDownloadEventArgs : SyncStateEventArgs
    {
        public string docName;
        public int downloadSize;
    }

    /// <summary>
    /// DownloadDependency: a file the document needs, downloaded with it.
    /// </summary>
    public class DependencyDownloadEventArgs : SyncStateEventArgs
    {
        public string docName;
        public string dependencyName;
        public int downloadSize;
    }

    /// <summary>
    /// CustomDataSyncInProgress: the plug-in whose data is synchronized.
    /// </summary>
    public class CustomPluginSyncEventArgs : SyncStateEventArgs
    {
        public string pluginName;
    }

    /// <summary>
    /// ItemDownloadFailed: the document that failed and why.
    /// </summary>
    public class ItemDownloadFailedEventArgs : SyncStateEventArgs
    {
        public string docName;
        public string reason;
    }
}
