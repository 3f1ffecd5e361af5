/*
 * Syncs text fragments of one publication over a core connection.
 */
using Ralmetra.Core.Comm.Client;
using System;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

public interface ITextFragmentSyncService
{
    void SyncTextFragment(ICoreConnection connection, Guid publicationId);
}
