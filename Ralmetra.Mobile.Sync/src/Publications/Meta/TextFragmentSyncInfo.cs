/*
 * Carries a prepared text-fragment sync: the import request, the bookmark items to upload, and the
 * unique names of what was exported.
 */
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;

namespace Ralmetra.Mobile.Sync.Publications.Meta;

public class TextFragmentSyncInfo
{
    public TextFragmentSyncInfo(ImportRequest importRequest, IEnumerable<BookmarkSyncItem> itemsToExport, IEnumerable<string> exportedUniqueNames)
    {
        // All three arguments are required. A null argument fails at construction instead of at
        // use.
        ImportRequest = importRequest ?? throw new ArgumentNullException(nameof(importRequest));
        ItemsToExport = itemsToExport ?? throw new ArgumentNullException(nameof(itemsToExport));
        ExportedUniqueNames = exportedUniqueNames ?? throw new ArgumentNullException(nameof(exportedUniqueNames));
    }

    public ImportRequest ImportRequest { get; }
    public IEnumerable<BookmarkSyncItem> ItemsToExport { get; }
    public IEnumerable<string> ExportedUniqueNames { get; }
}
