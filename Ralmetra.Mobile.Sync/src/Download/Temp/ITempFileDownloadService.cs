/*
 * Queues temporary file requests and streams their responses once downloaded.
 */
using System;

namespace Ralmetra.Mobile.Sync.Download.Temp;

public interface ITempFileDownloadService
{
    void Enqueue(TempFileRequest request);

    IObservable<TempFileResponse> DownloadedStream { get; }
}
