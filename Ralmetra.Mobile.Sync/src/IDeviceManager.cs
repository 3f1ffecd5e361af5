/*
 * Device recycling: starts a recycle that yields a result or an error, signals recycled devices,
 * and exposes whether recycling is running.
 */
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using System;
using System.Reactive;

namespace Ralmetra.Mobile.Sync;

public interface IDeviceManager
{
    IObservable<Option<RecycleResult, RecycleDeviceError>> Recycle();

    IObservable<Unit> DeviceRecycledStream { get; }

    IObservable<bool> IsRecycling { get; }
}
