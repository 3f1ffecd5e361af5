/*
 * A disposable car events manager that is started by calling Init.
 */
using System;

namespace Ralmetra.Car
{
    public interface ICarEventsManager : IDisposable
    {
        void Init();
    }
}
