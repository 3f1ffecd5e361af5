/*
 * Supplies the ExportSyncItem values that are to be exported.
 */
using System.Collections.Generic;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

public interface IExportSyncItemProvider
{
    IEnumerable<ExportSyncItem> ProvideSyncItems();
}
