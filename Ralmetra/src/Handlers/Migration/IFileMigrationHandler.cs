/*
 * Declares a disposable handler whose file migration is exposed as a Unit observable.
 */
using System;
using System.Reactive;

namespace Ralmetra.Handlers.Migration
{
    public interface IFileMigrationHandler : IDisposable
    {
        IObservable<Unit> MigrateFiles();
    }
}
