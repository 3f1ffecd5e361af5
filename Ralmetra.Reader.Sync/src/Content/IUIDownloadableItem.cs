/*
 * Callbacks a UI item receives during a content download: enqueued, started, progress, ended, and
 * hint updates.
 */
using System;

using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Content
{
    public interface IUIDownloadableItem
    {
        void UpdateHint(VersionInfo ver);
        void UpdateDownloadProgress (int progress, bool cancelled);
        void SetDownloadStarted ();

        void SetDownloadEnded(VersionInfo ver, ContentDownloadState state, Exception e);
        void SetDownloadEnqueued ();
    }
}
