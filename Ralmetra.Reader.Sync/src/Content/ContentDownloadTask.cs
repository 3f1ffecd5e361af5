/*
 * Tracks the state and progress of one content download and reports both through events. State
 * moves from NEW through ENQUEUED and DOWNLOADING to one of the final states CANCELLED, FAILED or
 * SUCCEED. updateState refuses any change out of a final state and pulses waiters, so WaitForEnd
 * can block until a final state is reached. download hands the task itself to a FilePartDownloader
 * as progress listener, so the write callbacks feed byte counts, percentage and cancellation
 * checks back into this object.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using System;
using System.Threading;

namespace Ralmetra.Reader.Sync.Content
{
  public class ContentDownloadTask : StreamSaveProgress
  {
    public ContentInfo Content { get; }

    /// <summary>
    /// Guards state transitions and is the monitor that WaitForEnd waits on.
    /// </summary>
    private readonly object stateLock = new object();
    private readonly SyncManager mgr;
    /// <summary>
    /// Starts from the length given to OnWriteStarted and grows with each OnBytesWritten.
    /// </summary>
    private int writtenSoFar;

    public virtual ContentDownloadState State { get; protected set; }

    public void Cancel() => this.updateState(ContentDownloadState.CANCELLED);

    public event Action OnCancelled;

    public event Action OnDownloadStarted;

    public event Action OnSuccess;

    public event Action<Exception> OnFailed;

    internal ContentDownloadTask(SyncManager sync, ContentInfo content)
    {
      this.Content = content;
      this.mgr = sync;
      this.State = ContentDownloadState.NEW;
    }

    internal bool updateState(ContentDownloadState newState, Exception e = null)
    {
      // A repeated request for the current state returns true without locking or raising events,
      // so each handler fires once per transition.
      if (newState == this.State)
        return true;
      lock (this.stateLock)
      {
        switch (this.State)
        {
          // Final states are never left: the attempt is logged with a stack trace and false is
          // returned.
          case ContentDownloadState.CANCELLED:
          case ContentDownloadState.FAILED:
          case ContentDownloadState.SUCCEED:
            string stackTrace = Environment.StackTrace;
            Log.Warning(this, "state update {1}->{2} in final state trace: {0}", stackTrace, this.State, newState);
            return false;
        }
        this.State = newState;
        // Handlers run while stateLock is held, and before waiters are woken.
        switch (this.State)
        {
          case ContentDownloadState.CANCELLED:
            if (this.OnCancelled != null)
              this.OnCancelled();
            break;
          case ContentDownloadState.DOWNLOADING:
            if (this.OnDownloadStarted != null)
              this.OnDownloadStarted();
            break;
          case ContentDownloadState.SUCCEED:
            if (this.OnSuccess != null)
              this.OnSuccess();
            break;
          case ContentDownloadState.FAILED:
            if (this.OnFailed != null)
              this.OnFailed(e);
            break;
        }
        Monitor.PulseAll(this.stateLock);
        return true;
      }
    }

    internal void download(ICoreConnection conn)
    {
      // No-op when the drain loop has already set DOWNLOADING.
      this.updateState(ContentDownloadState.DOWNLOADING);
      new FilePartDownloader(this.mgr)
      {
        ProgressListener = this
      }.downloadIssuePart(this.Content, conn);
    }

    public event Action<int> OnProgressChanged;

    public event Action<int, bool> OnBytesDownloaded;

    public virtual int Progress { get; protected set; }

    public override bool OnWriteStarted(int currLen)
    {
      // currLen replaces the running count instead of being added to it.
      this.writtenSoFar = currLen;
      this.updateProgress();
      bool cancelled = this.checkIfCancelled();
      if (this.OnBytesDownloaded != null)
        this.OnBytesDownloaded(currLen, cancelled);
      // Returns true when the task has been cancelled.
      return cancelled;
    }

    public override bool OnBytesWritten(int count)
    {
      this.writtenSoFar += count;
      bool cancelled = this.checkIfCancelled();
      // After a cancel the percentage is frozen, but byte listeners are still told about the
      // chunk.
      if (!cancelled)
        this.updateProgress();
      if (this.OnBytesDownloaded != null)
        this.OnBytesDownloaded(count, cancelled);
      return cancelled;
    }

    public void WaitForEnd()
    {
      lock (this.stateLock)
      {
        // Loops because a pulse also comes from non-final transitions such as DOWNLOADING.
        while (this.State != ContentDownloadState.CANCELLED && this.State != ContentDownloadState.FAILED && this.State != ContentDownloadState.SUCCEED)
          Monitor.Wait(this.stateLock);
      }
    }

    private bool checkIfCancelled()
    {
      lock (this.stateLock)
        return this.State == ContentDownloadState.CANCELLED;
    }

    private void updateProgress()
    {
      // Truncates toward zero: 2500 bytes of a 10000-byte content gives 25, and so does 2530.
      int progress = (int) (100.0 * ((double) this.writtenSoFar / (double) this.Content.Size));
      // Raised only when the whole percentage changes, so 2500 and then 2530 bytes raise it once.
      if (progress != this.Progress && this.OnProgressChanged != null)
        this.OnProgressChanged(progress);
      this.Progress = progress;
    }

    public override void OnWriteFailure(Exception reason)
    {
      this.updateState(ContentDownloadState.FAILED, reason);
    }

    /// <summary>
    /// Nothing to do here; success is reported by OnSaveCommited.
    /// </summary>
    public override void OnWriteEnded()
    {
    }

    public override void OnSaveCommited() => this.updateState(ContentDownloadState.SUCCEED);
  }
}
