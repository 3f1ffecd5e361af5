/*
 * A Daltevan download manager that also exposes its download events as an observable stream.
 */
using Daltevan.DownloadManager;
using System;

namespace Ralmetra.Mobile.Sync.Download;

public interface IReactiveDownloadManager<T> : IDownloadManager<T> where T : DownloadItem
{
    IObservable<DownloadManagerEvent<T>> DownloadEventsStream { get; }
}
