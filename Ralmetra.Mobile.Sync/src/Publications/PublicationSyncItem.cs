/*
 * Holds one publication's sync request: the requested action, an optional publication id, the
 * list-item payload and a sample flag, all fixed at construction. A local publication can be
 * attached afterwards, but only when the action is Update.
 */
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Sync.Publications;

public class PublicationSyncItem
{
    public PublicationSyncItem(SyncAction requestedAction,
        Optional.Option<PublicationId> publicationId,
        AbstractListItem syncData,
        bool isSample)
    {
        RequestedAction = requestedAction;
        PublicationId = publicationId;
        SyncData = syncData ?? throw new ArgumentNullException(nameof(syncData));
        IsSample = isSample;
    }

    public SyncAction RequestedAction { get; }
    public Optional.Option<PublicationId> PublicationId { get; }
    public AbstractListItem SyncData { get; }
    /// <summary>
    /// Starts as None and is set only through AddPublicationData, so it stays None for every action
    /// other than Update.
    /// </summary>
    public Optional.Option<IPublication> LocalPublication { get; private set; } = Optional.Option.None<IPublication>();

    public void AddPublicationData(IPublication publication)
    {
        if (publication == null) throw new ArgumentNullException(nameof(publication));
        if (RequestedAction != SyncAction.Update)
            throw new InvalidOperationException("unable to add publication where requested action is not update");
        LocalPublication = Optional.OptionExtensions.Some(publication);
    }

    public bool IsSample { get; }
}
