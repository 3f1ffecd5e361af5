using System.Reactive;
using Ralmetra.Kindle.Sync.Errors;
using Optional;

namespace Ralmetra.Kindle.Sync;

/// <summary>
/// Kindle device manager
/// </summary>
public interface IKindleDeviceManager
{
    /// <summary>
    /// Recycle device
    /// </summary>
    IObservable<Option<Unit, KindleRecycleDeviceError>> Recycle(long deviceId);
}
