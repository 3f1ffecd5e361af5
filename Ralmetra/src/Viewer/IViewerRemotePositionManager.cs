/*
 * Declares resume, sleep and destroy hooks for remote positions, a write-only sync start date, and
 * a stream that pairs a flag with an optional chosen position.
 */
using System;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Viewer
{
    internal interface IViewerRemotePositionManager
    {
        void OnDestroy();
        void OnResume(IEbook ebook);
        void OnSleep();
        Option<DateTime> SyncStartDate { set; }
        IObservable<(bool, Option<EpubPosition>)> PositionChoosedStream { get; }
    }
}
