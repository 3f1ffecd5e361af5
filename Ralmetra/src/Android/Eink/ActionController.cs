/*
 * Starts the reader's main event loop once per process, registering it with the sync manager
 * before starting it, and logs plugin load failures as warnings.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.App;
using Ralmetra.Reader;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Sync.Content;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Dialogs;

namespace Ralmetra.Android.Eink
{
	using Log = Ralmetra.Core.Utils.Diag.Log;
  static class ActionController
  {
    static bool initialized = false;
    static readonly object initLock = new object();
    
    internal static void Initialize(bool startServer, Context appContext)
    {
      lock (initLock)
      {
        if (initialized)
          return;

        // The flag is set before the loop is built, so if startup throws, later calls still return
        // early without retrying.
        initialized = true;
        Reader.ControlFlow.MainEventLoop eventLoop = new Reader.ControlFlow.MainEventLoop();     

        Reader.Sync.SyncManager.Instance.Register(eventLoop);
        eventLoop.startEventLoop();

        Log.Verbose(null, "Ralmetra initialized");
      }
    }

    /// <summary>
    /// Logs the plugin class name, message and stack trace at warning level.
    /// </summary>
    static void Instance_OnPluginLoadFailed(Reader.Db.Documents.PluginInfo info, Exception reason)
    {
      Log.Warning(null, "Failed to load plugin {0}; reason: {1}\r\n{2}",
          info.ClassName, reason.Message, reason.StackTrace);
    }
  }
}
