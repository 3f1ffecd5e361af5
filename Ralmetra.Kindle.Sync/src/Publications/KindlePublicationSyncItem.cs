/*
 * Holds one sync decision for a publication: the requested action, an optional publication id, the
 * list item it came from and an optional matching local publication. The extension methods reduce
 * the requested action to yes/no checks that work on any IKindlePublicationSyncItem and throw on a
 * null item.
 */
using System;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Kindle.Db.Publications.Model;
using Optional;

namespace Ralmetra.Kindle.Sync.Publications;

public class KindlePublicationSyncItem : IKindlePublicationSyncItem
{
    public KindlePublicationSyncItem(
        KindleSyncItemAction requestedItemAction,
        Option<PublicationId> publicationId,
        AbstractListItem document,
        Option<IKindlePublication> localPublication)
    {
        RequestedItemAction = requestedItemAction;
        PublicationId = publicationId;
        // Only the document is null-checked. The other arguments are stored as given, and an
        // absent id or local publication is carried as None.
        Document = document ?? throw new ArgumentNullException(nameof(document));
        LocalPublication = localPublication;
    }

    public KindleSyncItemAction RequestedItemAction { get; }

    public Option<PublicationId> PublicationId { get; }

    public AbstractListItem Document { get; }

    public Option<IKindlePublication> LocalPublication { get; }
}

public static class KindlePublicationSyncItemExtensions
{
    public static bool ShouldBeDownloaded(this IKindlePublicationSyncItem syncItem)
    {
        if (syncItem == null)
        {
            throw new ArgumentNullException(nameof(syncItem));
        }

        return syncItem.RequestedItemAction == KindleSyncItemAction.Download;
    }

    public static bool ShouldBeUpdated(this IKindlePublicationSyncItem syncItem)
    {
        if (syncItem == null)
        {
            throw new ArgumentNullException(nameof(syncItem));
        }

        return syncItem.RequestedItemAction == KindleSyncItemAction.Update;
    }
}
