using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle transfer manager for copy/delete publications from device
/// </summary>
public interface IKindleTransferManager
{
    /// <summary>
    /// Transferring state
    /// </summary>
    IObservable<bool> IsTransferring { get; }

    /// <summary>
    /// Request copy/delete publications to device
    /// </summary>
    /// <param name="transferRequest">Transfer request</param>
    /// <returns>Request id or error</returns>
    IObservable<Option<Guid, KindleTransferError>> Transfer(KindleTransferRequest transferRequest);
}
