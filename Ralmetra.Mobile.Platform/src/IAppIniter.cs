/*
 * Two-stage startup contract: PreInit prepares the database, Init completes setup, and each flag
 * reports its stage.
 */
using System;
using System.Reactive;

namespace Ralmetra.Mobile.Platform;

public interface IAppIniter
{
    bool IsDbInitialized { get; }
    bool IsAppInitialized { get; }
    IObservable<Unit> Init();
    IObservable<Unit> PreInit();
}
