/*
 * A disposable service whose work is started by calling InitSubscription.
 */
using System;

namespace Ralmetra.Car
{
    public interface IAudioNotReadyService : IDisposable
    {
        void InitSubscription();
    }
}
