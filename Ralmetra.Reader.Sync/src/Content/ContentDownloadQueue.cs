/*
 * Runs content downloads one at a time on a single background thread. enqueueDownload and
 * restartQueue start that thread only when the running flag is clear, and both hold the tasks lock
 * while doing so. The thread first waits for any sync in progress, opens its own connection and
 * logs in once. It then drains the queue, driving each ContentDownloadTask through DOWNLOADING to
 * SUCCEED or FAILED, and calls SyncManager.FinallyEnded whenever it exits.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Reader.Db.Documents;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ralmetra.Reader.Sync.Content
{
  internal class ContentDownloadQueue
  {
    private readonly SyncManager sync;
    /// <summary>
    /// True while a drain thread exists; it is read and written under the tasks lock, so a new
    /// thread starts only after the previous one has cleared it.
    /// </summary>
    private bool running;
    private readonly Queue<ContentDownloadTask> tasks = new Queue<ContentDownloadTask>();

    internal ContentDownloadQueue(SyncManager manager) => this.sync = manager;

    internal ContentDownloadTask enqueueDownload(ContentInfo content, Action onStart)
    {
      lock (this.tasks)
      {
        ContentDownloadTask contentDownloadTask = new ContentDownloadTask(this.sync, content);
        // The task is marked ENQUEUED before the drain thread can see it.
        contentDownloadTask.updateState(ContentDownloadState.ENQUEUED);
        // The handler is attached before the task is queued, so it cannot miss the DOWNLOADING
        // transition.
        if (onStart != null)
          contentDownloadTask.OnDownloadStarted += onStart;
        this.tasks.Enqueue(contentDownloadTask);
        this.ensureRunning();
        return contentDownloadTask;
      }
    }

    internal void restartQueue()
    {
      lock (this.tasks)
      {
        // An empty queue needs no thread; otherwise ensureRunning starts one only if none is
        // running.
        if (this.tasks.Count == 0)
          return;
        this.ensureRunning();
      }
    }

    internal void cancelAll()
    {
      lock (this.tasks)
      {
        // Tasks are only marked here and stay queued; the drain loop discards CANCELLED tasks as
        // it dequeues them.
        foreach (ContentDownloadTask task in this.tasks)
          task.updateState(ContentDownloadState.CANCELLED);
      }
    }

    private void ensureRunning()
    {
      if (this.running)
        return;
      Thread thread = new Thread(new ThreadStart(this.runDownloadThread));
      thread.Name = "DownloadContentQueue";
      thread.IsBackground = true;
      // The flag is set before Start, so another call made under the lock cannot start a second
      // thread.
      this.running = true;
      thread.Start();
    }

    internal event Action<Exception> OnLoginFailed;

    private void runDownloadThread()
    {
      try
      {
        this.downloadLoop();
      }
      finally
      {
        // Runs on every exit of the loop, including when it throws.
        this.sync.FinallyEnded();
      }
    }

    private void downloadLoop()
    {
      ICoreConnection conn = null;
      DocumentDownloader downloader = null;
      try
      {
        // A sync already in progress is waited out before this queue opens its own connection.
        if (this.sync.IsInProgress)
          this.sync.WaitForSyncEnd();
        conn = ConnectionFactory.CoreConnection();
        this.sync.login(conn, true);
        downloader = new DocumentDownloader(conn, this.sync, false);
      }
      catch (Exception ex)
      {
        if (this.OnLoginFailed != null)
        {
          this.OnLoginFailed(ex);
        }
        this.sync.FireEvent(SyncState.LOGIN_ERROR, ex);
        // When login fails, every queued task is marked FAILED but left in the queue, and running
        // is cleared so the next enqueue or restartQueue makes a new attempt.
        lock (this.tasks)
        {
          this.running = false;
          foreach (ContentDownloadTask task in this.tasks)
            task.updateState(ContentDownloadState.FAILED);
        }
        return;
      }
      ContentDownloadTask contentDownloadTask = null;
      try
      {
        while (true)
        {
          lock (this.tasks)
          {
            if (this.tasks.Count == 0)
            {
              this.running = false;
              break;
            }
            // The continue inside the lock skips a task that was cancelled while it waited.
            contentDownloadTask = this.tasks.Dequeue();
            if (contentDownloadTask.State == ContentDownloadState.CANCELLED)
              continue;
          }
          try
          {
            // Returns false when the task is already in a final state, for example when it was
            // cancelled between dequeue and here, so it is not downloaded.
            if (contentDownloadTask.updateState(ContentDownloadState.DOWNLOADING))
            {
              DocumentInfo document = contentDownloadTask.Content.Version.Document;
              downloader.GetSingleItemDocumentList(document.Id, document.Name, contentDownloadTask.Content.Version.Version, true, false);
              contentDownloadTask.download(conn);
              // The download may already have ended in CANCELLED or FAILED through the progress
              // callbacks; if OnSaveCommited already set SUCCEED, the same-state call returns
              // immediately.
              if (contentDownloadTask.State != ContentDownloadState.CANCELLED && contentDownloadTask.State != ContentDownloadState.FAILED)
                contentDownloadTask.updateState(ContentDownloadState.SUCCEED);
            }
          }
          catch (Exception ex)
          {
            // A failure inside one task marks only that task, and the loop moves on to the next.
            contentDownloadTask.updateState(ContentDownloadState.FAILED, ex);
          }
          // Cleared so that the outer catch does not put a finished task back in the queue.
          contentDownloadTask = null;
        }
      }
      catch (Exception)
      {
        // Reached only on failures outside the per-task handler; the task in hand is put back at
        // the tail of the queue.
        lock (this.tasks)
        {
          if (contentDownloadTask != null)
            this.tasks.Enqueue(contentDownloadTask);
          this.running = false;
        }
      }
      finally
      {
        // Fired whenever login succeeded, whether the loop ended normally or by an exception.
        this.sync.FireEvent(SyncState.LOGGED_OUT);
      }
    }
  }
}
