using System;
using Android.Content;

namespace Ralmetra.Activities
{
    /// <summary>
    /// The older app's crash log: once started, an exception that nothing catches is written to the app's log
    /// before the process ends (the crash-report service it was sent to is not part of this app).
    /// </summary>
    public static class HockeyLogService
    {
        private static bool _started;

        public static void Init(Context context)
        {
            if (_started)
            {
                return;
            }

            _started = true;
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Core.Utils.Diag.Log.Error(e.ExceptionObject as Exception, "{0}: unhandled exception", context.PackageName);
        }
    }
}
