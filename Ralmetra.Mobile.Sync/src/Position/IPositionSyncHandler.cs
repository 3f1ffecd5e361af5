/*
 * Position sync: retrieves remote positions for an import item with a cancellation source, sends
 * meta and position for an export item, and waits for sending to end.
 */
using Ralmetra.Mobile.Sync.Publications.Meta;
using System.Collections.Generic;
using System.Threading;

namespace Ralmetra.Mobile.Sync.Position;

public interface IPositionSyncHandler
{
    IEnumerable<long> RetrieveCurrentRemotePosition(PositionImportSyncItem importSyncItem, CancellationTokenSource tokenSrc);

    void SendMetaAndPosition(MetaExportSyncItem exportSyncItem);

    void WaitForSendToEnd();
}
