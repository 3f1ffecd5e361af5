/*
 * Runs automatic sync tasks in order on one background thread, which keeps a single logged-in
 * connection for the whole queue and disconnects when the queue is drained. enqueue starts the
 * thread when none is running. waitForFinish sets finishing, which makes the thread stop after its
 * current task, and blocks until the thread clears IsRunning and pulses. RunTask either runs a
 * full or content-info custom sync, or exports a single item and records the result on local rows
 * through updateLocalData. Each task's TaskCompletedCallback receives the exception that ended the
 * task, or null.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ralmetra.Reader.Sync.CustomSync.Auto
{
  internal class SyncQueue
  {
    /// <summary>
    /// The queue, IsRunning, finishing and autoSyncThread are only touched under taskLock.
    /// </summary>
    private Queue<AutoSyncTask> tasks = new Queue<AutoSyncTask>();
    private readonly object taskLock = new object();
    private bool finishing;
    private Thread autoSyncThread;

    internal bool IsRunning { get; private set; }

    internal void enqueue(AutoSyncTask task)
    {
      lock (this.taskLock)
      {
        this.tasks.Enqueue(task);
        // While finishing, the task is kept but no thread is started, so it waits for a later
        // enqueue after waitForFinish returns.
        if (this.finishing)
        {
          Log.Warning(this, "adding task to finishing queue: {0}", task.ToString());
        }
        else
        {
          if (!this.IsRunning)
          {
            // Setting IsRunning after Start is safe because the new thread needs taskLock before
            // it reads anything.
            this.start();
            this.IsRunning = true;
          }
          Log.Verbose(this, "enqueued auto sync task: {0}", task.SyncAll ? "refresh" : task.Item?.ToString());
        }
      }
    }

    internal void waitForFinish()
    {
      lock (this.taskLock)
      {
        this.finishing = true;
        // Loops because Wait can return before the thread has cleared IsRunning.
        while (this.IsRunning)
          Monitor.Wait(this.taskLock);
        // Cleared so that a later enqueue can start a new thread.
        this.finishing = false;
      }
    }

    private void start()
    {
      this.autoSyncThread = new Thread(new ThreadStart(this.run));
      this.autoSyncThread.Name = "auto sync";
      this.autoSyncThread.IsBackground = true;
      this.autoSyncThread.Start();
    }

    private void run()
    {
      ICoreConnection conn = null;
      // Connection and login state carry over between tasks; run passes a shouldDisconnect that
      // always returns false, so the connection stays open until the loop ends.
      bool isLogged = false;
      while (true)
      {
        AutoSyncTask autoSyncTask = null;
        Exception error = null;
        lock (this.taskLock)
        {
          // finishing is checked before each dequeue, so tasks still queued stay there.
          if (this.finishing)
            break;
          if (this.tasks.Count == 0)
            break;
          autoSyncTask = this.tasks.Dequeue();
        }
        try
        {
          SyncQueue.RunTask(autoSyncTask, ref conn, ref isLogged, () => false);
        }
        catch (Ralmetra.Core.Comm.Exceptions.InvalidVersionException ex)
        {
          Log.Warning(this, "exception during auto sync: {0}", ex);
          error = ex;
        }
        catch (Exception ex)
        {
          Log.Warning(this, "exception during auto sync: {0}", ex);
          error = ex;
        }
        try
        {
          // Failures inside the callback are only logged and do not stop the queue.
          if (autoSyncTask.TaskCompletedCallback != null)
            autoSyncTask.TaskCompletedCallback(error);
        }
        catch (Exception ex)
        {
          Log.Warning(this, "failed to notify completed callback: {0}", ex);
        }
      }
      SyncQueue.disconnect(conn);
      lock (this.taskLock)
      {
        this.IsRunning = false;
        this.autoSyncThread = null;
        // A task enqueued after the loop saw an empty queue but before IsRunning was cleared did
        // not start a thread, because enqueue saw IsRunning true; restarting here picks it up.
        if (this.tasks.Count > 0 && !this.finishing)
        {
          this.start();
          this.IsRunning = true;
        }
        // Wakes waitForFinish.
        Monitor.Pulse(this.taskLock);
      }
    }

    public static void RunTask(
      AutoSyncTask task,
      ref ICoreConnection conn,
      ref bool isLogged,
      Func<bool> shouldDisconnect)
    {
      // Connects and logs in lazily, when there is no connection or no login yet.
      if (conn == null || !isLogged)
      {
        conn = ConnectionFactory.CoreConnection();
        SyncManager.Instance.doLogin(conn, true);
        isLogged = true;
      }
      if (task.SyncAll)
      {
        CustomSynchronizer cs = new CustomSynchronizer(SyncManager.Instance, false);
        try
        {
          // Failures of the full sync are logged and swallowed, so the task's callback receives
          // null.
          cs.synchronize(conn, false, false, false);
        }
        catch (Exception ex)
        {
          Log.Warning(nameof (SyncQueue), "CustomSynchronizer Exception " + ex.Message);
        }
        Log.Warning(nameof (SyncQueue), "finished auto refresh");
      }
      else if (task.Type == CustomSyncType.ContentInfo)
      {
        CustomSynchronizer cs = new CustomSynchronizer(SyncManager.Instance, false);
        try
        {
          // Same as the full refresh except for the last flag passed to synchronize.
          cs.synchronize(conn, false, false, true);
        }
        catch (Exception ex)
        {
          Log.Warning(nameof (SyncQueue), "CustomSynchronizer Exception " + ex.Message);
        }
        Log.Warning(nameof (SyncQueue), "finished auto refresh");
      }
      else
      {
        SyncItemId synchronizationId = task.Item.SynchronizationId;
        Log.Warning(nameof (SyncQueue), "started sync of item={0} ts={1}", task.Item.Type, synchronizationId.TimeStamp);
        // Asks the server whether it wants this one item exported.
        SyncCustomListResp syncList = conn.GetSyncList(new SyncItemId[1]
        {
          synchronizationId
        }, task.Type, true);
        AbstractBookSyncItem[] expResp;
        // With nothing to export the task only logs, and local data is left unchanged.
        if (syncList.ExportItemCount == 0)
        {
          Log.Error("nothing to export for item = {0}", task.Item.ToString());
        }
        else
        {
          // The server must ask for exactly this item and nothing else; otherwise the exception
          // reaches the callback and no local data changes.
          if (!syncList.ExportItems[0].Equals(synchronizationId))
            throw new Exception(string.Format("server demands export of item other than {0}", task.Item.ToString()));
          if (syncList.ExportItemCount > 1)
            throw new Exception("expected only 1 item to export");
          expResp = conn.Export(new List<AbstractSyncItem>()
          {
            task.Item
          });
          SyncQueue.updateLocalData(task, expResp);
          // Only access-count and stats exports are followed by an import.
          if (task.Type == CustomSyncType.BookAccessCount || task.Type == CustomSyncType.BookStatsData)
            conn.Import(new ImportRequest());
        }
      }
      // The caller decides whether to drop the connection after each task.
      if (shouldDisconnect())
      {
        SyncQueue.disconnect(conn);
        conn = null;
        isLogged = false;
      }
    }

    private static void disconnect(ICoreConnection conn)
    {
      // Disconnect failures are swallowed.
      if (conn == null)
        return;
      try
      {
        SyncManager.Instance.disconnect(conn);
      }
      catch
      {
      }
    }

    private static void updateLocalData(
      AutoSyncTask task,
      AbstractBookSyncItem[] expResp)
    {
      // Types not listed here change no local data.
      switch (task.Type)
      {
        case CustomSyncType.BookAccessCount:
          VersionInfo accessVersion = VersionInfo.getById(task.VerId);
          accessVersion.setAccessCountSynchronized();
          accessVersion.save();
          break;
        case CustomSyncType.BookStatsData:
          // An empty export response leaves the version unchanged; otherwise the server totals are
          // copied in and the local TimeSpent is reset to zero.
          if (expResp.Length == 0)
            break;
          VersionInfo statsVersion = VersionInfo.getById(task.VerId);
          if (statsVersion == null)
          {
            Log.Warning(nameof (SyncQueue), "version id = {0} does not exist", task.VerId);
            break;
          }
          BookSyncResp bookSyncResp = (BookSyncResp) expResp[0];
          statsVersion.TotalAccessCount = bookSyncResp.TotalAccessCount;
          statsVersion.TotalTimeSpent = bookSyncResp.TotalSecondsSpent;
          statsVersion.TimeSpent = 0L;
          statsVersion.save();
          break;
        case CustomSyncType.BookRating:
          VersionInfo ratedVersion = VersionInfo.getById(task.VerId);
          if (ratedVersion == null)
          {
            Log.Warning(nameof (SyncQueue), "rated version id = {0} does not exist", task.VerId);
            break;
          }
          ratedVersion.setRatingSynchronized();
          ratedVersion.save();
          break;
        case CustomSyncType.DocumentLinkedItems:
        case CustomSyncType.DocumentStats:
          // A live item's bookmarks are stamped with the last notes sync date; a removed item's
          // linked items are deleted.
          if (!task.IsRemoved)
          {
            UserItemFactory.Bookmarks.setUpToDate(task.DocItemId, DocDb.Instance.SynchronizationDates.LastSyncNotes.Value);
            break;
          }
          UserItemFactory.DocumentLinkedItems.Delete(task.DocItemId);
          break;
        case CustomSyncType.Notes:
          // Same pattern for notes: a live note is marked up to date, and a removed one is
          // deleted.
          if (!task.IsRemoved)
          {
            UserItemFactory.Notes.setUpToDate(task.DocItemId, DocDb.Instance.SynchronizationDates.LastSyncNotes.Value);
            break;
          }
          UserItemFactory.Notes.Delete(task.DocItemId);
          break;
        case CustomSyncType.TimeStatsData:
          TimeStatsInfo.markVersionStatsAsSend(task.VerId);
          break;
      }
    }
  }
}
