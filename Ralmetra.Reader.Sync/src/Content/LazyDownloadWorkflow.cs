/*
 * Keeps the application-wide record of content downloads the user started, keyed by version id,
 * together with the message-box handlers that report download queue errors. startDownload checks
 * unlimited access, asks for confirmation and content type when needed, records a
 * SingleItemDownload and subscribes the caller's message box. stopDownload cancels that entry,
 * forgets it and unsubscribes its handler. The downloads map and errHandlers are both guarded by
 * locking downloads. Queue errors from SyncManager arrive through the static constructor's
 * subscription and are passed, localized, to OnContentDownloadError subscribers, while
 * OnDownloadQueueCountChanged reports the map size after each add or remove.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using System;
using System.Collections.Generic;

namespace Ralmetra.Reader.Sync.Content
{
  public static class LazyDownloadWorkflow
  {
    /// <summary>
    /// One entry per version id; an entry's presence is what isDownloading and DownloadsCount
    /// report.
    /// </summary>
    private static readonly Dictionary<long, SingleItemDownload> downloads = new Dictionary<long, SingleItemDownload>();
    /// <summary>
    /// Holds, for each version id, the exact delegate that was subscribed for it, so that it can be
    /// removed later; a null value means there is nothing to remove.
    /// </summary>
    private static Dictionary<long, Action<string>> errHandlers = new Dictionary<long, Action<string>>();

    static LazyDownloadWorkflow()
    {
      // Runs once, when the class is first used.
      SyncManager.Instance.OnContentDownloadQueueError += new Action<Exception>(LazyDownloadWorkflow.Instance_OnContentDownloadQueueError);
    }

    public static event Action<string> OnContentDownloadError;

    private static void Instance_OnContentDownloadQueueError(Exception error)
    {
      // The localized exception text is inserted into the queue-error format string.
      string message = string.Format(StringResources.lazy_download_queue_err, IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(error));
      // Copied to a local so a clear made between the check and the call cannot null it.
      Action<string> handler = LazyDownloadWorkflow.OnContentDownloadError;
      if (handler == null)
        return;
      handler(message);
    }

    public static void ClearDownloadErrorHandlers()
    {
      lock (LazyDownloadWorkflow.downloads)
      {
        // The event loses all subscribers, but the keys are kept with null values so that later
        // starts and stops skip the unsubscribe.
        LazyDownloadWorkflow.OnContentDownloadError = null;
        Dictionary<long, Action<string>> dictionary = new Dictionary<long, Action<string>>();
        foreach (KeyValuePair<long, Action<string>> errHandler in LazyDownloadWorkflow.errHandlers)
          dictionary[errHandler.Key] = null;
        LazyDownloadWorkflow.errHandlers = dictionary;
      }
    }

    public static void SetDefaultDownloadErrorHandler(IUIMessageBox mb)
    {
      lock (LazyDownloadWorkflow.downloads)
      {
        LazyDownloadWorkflow.OnContentDownloadError += new Action<string>(mb.ShowMessage);
        // Keys are copied first so the dictionary is not written while its key collection is being
        // enumerated; the event gets a single subscription, added above.
        long[] array = new long[LazyDownloadWorkflow.errHandlers.Count];
        LazyDownloadWorkflow.errHandlers.Keys.CopyTo(array, 0);
        foreach (long key in array)
          LazyDownloadWorkflow.errHandlers[key] = new Action<string>(mb.ShowMessage);
      }
    }

    public static bool UpdateDownloadListener(VersionInfo item, IUIDownloadableItem ui)
    {
      lock (LazyDownloadWorkflow.downloads)
      {
        SingleItemDownload singleItemDownload = LazyDownloadWorkflow.GetDownloadState(item);
        if (singleItemDownload == null)
          return false;
        // NEW and ENQUEUED show as queued, and DOWNLOADING also shows the current progress; any
        // other state returns false, as does an untracked version.
        switch (singleItemDownload.State)
        {
          case ContentDownloadState.ENQUEUED:
          case ContentDownloadState.NEW:
            singleItemDownload.updateUIItem(ui);
            ui.SetDownloadEnqueued();
            break;
          case ContentDownloadState.DOWNLOADING:
            singleItemDownload.updateUIItem(ui);
            ui.SetDownloadStarted();
            ui.UpdateDownloadProgress(singleItemDownload.CurrentProgress, false);
            break;
          default:
            return false;
        }
        return true;
      }
    }

    public static event Action<int> OnDownloadQueueCountChanged;

    public static int DownloadsCount
    {
      get
      {
        lock (LazyDownloadWorkflow.downloads)
          return LazyDownloadWorkflow.downloads.Count;
      }
    }

    public static bool startDownload(
      VersionInfo ver,
      IUIDownloadableItem uiItem,
      bool update,
      IUIMessageBox mb)
    {
      // Defaults to asking the user before the download starts.
      return LazyDownloadWorkflow.startDownload(ver, uiItem, update, mb, true);
    }

    public static bool startDownload(
      VersionInfo ver,
      IUIDownloadableItem uiItem,
      bool update,
      IUIMessageBox mb,
      bool ackStart)
    {
      if (ver == null)
        throw new ArgumentNullException(nameof (ver));
      // A message box is required whenever ackStart is true or a content type must be chosen, even
      // when update is true and neither question is asked.
      if (mb == null && (ackStart || ver.HasToSelectContent))
        throw new ArgumentNullException(nameof (mb));
      // When unlimited items cannot be downloaded, the reason is shown through mb, or an exception
      // is thrown if there is none; nothing is recorded.
      if (ver.IsUnlimited && !Config.Instance.CanDownloadUnlimited)
      {
        if (mb != null)
        {
          UnlimitedAccess unlimitedAccess = Config.Instance.GetUnlimitedAccess();
          AbstractUnlimitedInfo unlimitedState = Config.Instance.GetCurrentUnlimitedState();
          if (unlimitedAccess == UnlimitedAccess.NEED_SYNC)
            mb.ShowMessage(StringResources.err_unlimited_need_sync);
          else if (unlimitedState.ErrorCode == Ralmetra.Core.Comm.Packets.Responses.Unlimited.UnlimitedError.WORD_LIMIT_REACHED)
            mb.ShowMessage(unlimitedState.ServerErrorMessage);
          else
            mb.ShowMessage(StringResources.err_unlimited_access);
        }
        else
          throw new InvalidOperationException("cannot download unlimited item");
        return false;
      }
      lock (LazyDownloadWorkflow.downloads)
      {
        // A second start for a version already tracked returns false without touching the UI or
        // the handlers.
        if (LazyDownloadWorkflow.downloads.ContainsKey(ver.Id))
          return false;
        // With update true, both the start confirmation and the content type choice are skipped.
        if (!update)
        {
          if (ackStart && !mb.AskDownloadStart(ver))
            return false;
          if (ver.HasToSelectContent)
          {
            // If there is no message box or the user declines the choice, nothing is recorded.
            ContentType selected = ContentType.NONE;
            if (mb != null)
            {
              if (!mb.SelectContentType(ver, out selected))
                return false;
            }
            else
              return false;
            ver.SelectedContentType = selected;
            // The chosen type is saved before the download is recorded.
            ver.save();
          }
        }
        // The previous handler for this version is removed before a new one is added, so a version
        // keeps at most one tracked subscription.
        if (LazyDownloadWorkflow.errHandlers.ContainsKey(ver.Id))
        {
          Action<string> errHandler = LazyDownloadWorkflow.errHandlers[ver.Id];
          if (errHandler != null)
            LazyDownloadWorkflow.OnContentDownloadError -= errHandler;
        }
        if (mb != null)
        {
          LazyDownloadWorkflow.errHandlers[ver.Id] = new Action<string>(mb.ShowMessage);
          LazyDownloadWorkflow.OnContentDownloadError += LazyDownloadWorkflow.errHandlers[ver.Id];
        }
        // The UI is marked as enqueued before the SingleItemDownload is created with it.
        if (uiItem != null)
          uiItem.SetDownloadEnqueued();
        LazyDownloadWorkflow.downloads.Add(ver.Id, new SingleItemDownload(ver, uiItem, update));
        // Raised inside the lock with the new size, for example 3 after a third download is added.
        Action<int> downloadQueueCountChanged = LazyDownloadWorkflow.OnDownloadQueueCountChanged;
        if (downloadQueueCountChanged != null)
          downloadQueueCountChanged(LazyDownloadWorkflow.downloads.Count);
      }
      return true;
    }

    public static void stopAllDownloads()
    {
      List<long> longList;
      lock (LazyDownloadWorkflow.downloads)
      {
        longList = new List<long>();
        foreach (KeyValuePair<long, SingleItemDownload> download in LazyDownloadWorkflow.downloads)
          longList.Add(download.Key);
      }
      // Each stop takes the lock again; exceptions are swallowed so one failing stop does not
      // leave the later downloads running.
      foreach (long key in longList)
      {
        try
        {
          LazyDownloadWorkflow.stopDownload(key);
        }
        catch
        {
        }
      }
    }

    public static void StopDownloadConfirmed(VersionInfo ver, IUIMessageBox mb)
    {
      // Returns without stopping when the version is not tracked or the user declines; with a null
      // mb it stops without asking.
      if (!LazyDownloadWorkflow.isDownloading(ver) || mb != null && !mb.AskDownloadCancel(ver))
        return;
      LazyDownloadWorkflow.stopDownload(ver);
    }

    internal static void stopDownload(VersionInfo ver)
    {
      LazyDownloadWorkflow.stopDownload(ver.Id);
    }

    internal static void stopDownload(long verId)
    {
      lock (LazyDownloadWorkflow.downloads)
      {
        if (!LazyDownloadWorkflow.downloads.ContainsKey(verId))
          return;
        LazyDownloadWorkflow.downloads[verId].cancel();
        LazyDownloadWorkflow.downloads.Remove(verId);
        // The handler is unsubscribed and its key removed, unlike ClearDownloadErrorHandlers,
        // which keeps the keys.
        if (LazyDownloadWorkflow.errHandlers.ContainsKey(verId))
        {
          Action<string> errHandler = LazyDownloadWorkflow.errHandlers[verId];
          if (errHandler != null)
            LazyDownloadWorkflow.OnContentDownloadError -= errHandler;
          LazyDownloadWorkflow.errHandlers.Remove(verId);
        }
        Action<int> downloadQueueCountChanged = LazyDownloadWorkflow.OnDownloadQueueCountChanged;
        if (downloadQueueCountChanged != null)
          downloadQueueCountChanged(LazyDownloadWorkflow.downloads.Count);
      }
    }

    public static SingleItemDownload GetDownloadState(VersionInfo ver)
    {
      lock (LazyDownloadWorkflow.downloads)
      {
        if (LazyDownloadWorkflow.downloads.ContainsKey(ver.Id))
          return LazyDownloadWorkflow.downloads[ver.Id];
      }
      // Null means no download is tracked for this version.
      return null;
    }

    public static bool isDownloading(VersionInfo ver)
    {
      // A null version counts as not downloading instead of throwing.
      if (ver == null)
        return false;
      lock (LazyDownloadWorkflow.downloads)
        return LazyDownloadWorkflow.downloads.ContainsKey(ver.Id);
    }
  }
}
