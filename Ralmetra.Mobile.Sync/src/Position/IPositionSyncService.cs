using Optional;
using System;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Sync.Position;

public interface IPositionSyncService
{
    /// <summary>
    /// Stream with remote position and associated local id
    /// </summary>
    IObservable<RemotePositionResult> RemotePositionStream { get; }

    /// <summary>
    /// Gets publication's most actual position from remote end and squashes locally at the same time.
    /// </summary>
    /// <param name="localId">Publication's local id.</param>
    /// <param name="localPosition">Publication's local position.</param>
    Task GetRemotePosition(Guid localId, Option<long> localPosition);

    /// <summary>
    /// Gets publication's most actual position from remote end and squashes locally at the same time.
    /// </summary>
    /// <param name="localId">Publication's local id.</param>
    /// <param name="localPosition">Publication's local position.</param>
    /// <param name="intervalOrNone">Synchronization interval.</param>
    Task GetRemotePosition(Guid localId, Option<long> localPosition, Option<TimeSpan> intervalOrNone);

    /// <summary>
    /// Sends publications position to remote end.
    /// </summary>
    /// <param name="localId">Publication's local id.</param>
    /// <param name="ownerId">Device id.</param>
    /// <param name="forceSend">If <param>forceSend</param> is <c>true</c> sends position in any case;
    /// otherwise sends only if current timestamp is after (interval between last successful sync and <paramref name="localId"/> )
    /// and current timestamp before the end of current day</param>
    Task SendPosition(Guid localId, Guid ownerId, bool forceSend = false);

    /// <summary>
    /// Sends position with delay.
    /// </summary>
    /// <param name="localId">Local id.</param>
    /// <param name="ownerId">Owner id.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="repeat">If set to <c>true</c>.</param>
    Task SendPositionWithDelay(Guid localId, Guid ownerId, TimeSpan delay, bool repeat);

    /// <summary>
    /// Cancels sending position with delay.
    /// </summary>
    /// <param name="localId">Local id.</param>
    /// <param name="ownerId">Owner id.</param>
    void CancelSendingPositionWithDelay(Guid localId, Guid ownerId);
}
