/*
 * Keeps one lazily created instance and hands it to consumers as the interface. The static hooks
 * let lifecycle callers forward foreground, background and resume events into that same shared
 * instance.
 */
using System;

namespace Ralmetra.Droid.Native
{
    /// <summary>
    /// Tinny wrapper around <see cref="NativeAppStateService" />
    /// </summary>
    public class DroidAppStateService :  NativeAppStateService
    {
        /// <summary>
        /// Both properties return this one object, which is created on first access.
        /// </summary>
        private static readonly Lazy<DroidAppStateService> LazyInstance = new Lazy<DroidAppStateService>(() => new DroidAppStateService());

        private static DroidAppStateService DroidInstance => LazyInstance.Value;
        
        public static INativeAppStateService Instance => LazyInstance.Value;

        private DroidAppStateService()
        {
        }

        public static void OnEnterForeground() => DroidInstance.AppEntersForeground();

        public static void OnEnterBackground() => DroidInstance.AppEntersBackground();

        public static void OnResumed() => DroidInstance.AppResumed();
    }
}
