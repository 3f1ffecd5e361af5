/*
 * Stores the user name, user id, device id and device version in log4net context properties, so
 * log output on the current thread can include them. Setting Username also sets a combined
 * "thread" property. Clear resets only the per-thread properties.
 */
using log4net;
using System.Threading;

namespace Ralmetra.Core.Utils.Diag
{
    public class LogContext
    {
        const string USERNAME = "username";
        const string USERID = "user_id";
        const string DEVID = "dev_id";
        const string DEV_VERESION = "dev_ver";

        public static string Username
        {
            get { return LogicalThreadContext.Properties[USERNAME].ToString(); }
            set {
                // Username goes into the logical context, which flows to async work, and the
                // getter reads it from that same context.
                LogicalThreadContext.Properties[USERNAME] = value;
                // Combines the managed thread id and the name, so thread 7 with "user1" gives
                // "7:user1".
                ThreadContext.Properties["thread"] = Thread.CurrentThread.ManagedThreadId + ":" + value;
            }
        }

        public static string UserId
        {
            get { return ThreadContext.Properties[USERID].ToString(); }
            set { ThreadContext.Properties[USERID] = value; }
        }

        public static string DeviceId
        {
            get { return ThreadContext.Properties[DEVID].ToString(); }
            set { ThreadContext.Properties[DEVID] = value; }
        }

        public static void Clear()
        {
            // Only ThreadContext is cleared, so Username, which lives in LogicalThreadContext,
            // survives. "thread" is then reset to the bare id, such as 7.
            ThreadContext.Properties.Clear();
            ThreadContext.Properties["thread"] = Thread.CurrentThread.ManagedThreadId;
        }

        public static string DeviceVersion
        {
            get { return ThreadContext.Properties[DEV_VERESION].ToString(); }
            set { ThreadContext.Properties[DEV_VERESION] = value; }
        }
    }
}
