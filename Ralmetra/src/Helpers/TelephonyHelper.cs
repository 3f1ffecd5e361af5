/*
 * Reads the subscriber ID and the SIM operator code from TelephonyManager under a shared lock, and
 * returns null instead of throwing when the lookup fails.
 */
using System;
using Android.Telephony;

namespace Ralmetra.Helpers
{
    public static class TelephonyHelper
    {
        /// <summary>
        /// Serializes both lookups, so only one TelephonyManager query runs at a time.
        /// </summary>
        private static readonly object _simLock = new object();

        public static string GetImsi(global::Android.Content.Context context)
        {
            try
            {
                lock (_simLock)
                {
                    using (var tm = (TelephonyManager)context.GetSystemService(global::Android.Content.Context.TelephonyService))
                    {
                        // An empty string means the service reported no subscriber ID; null, from
                        // the catch, means the lookup itself failed.
                        return tm.SubscriberId ?? string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetOperator(global::Android.Content.Context context)
        {
            try
            {
                lock (_simLock)
                {
                    using (var tm =
                        (TelephonyManager) context.GetSystemService(global::Android.Content.Context.TelephonyService))
                    {
                        // The operator code is returned only when the SIM is ready; any other SIM
                        // state gives null.
                        return tm.SimState == SimState.Ready ? tm.SimOperator : null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
