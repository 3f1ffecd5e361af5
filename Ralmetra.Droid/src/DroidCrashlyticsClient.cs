/*
 * Lazy singleton that forwards log messages and the user identifier to Firebase Crashlytics,
 * rejecting null values with ArgumentNullException before the call.
 */
using System;

namespace Ralmetra.Droid
{
    public class DroidCrashlyticsClient : Crashlytics.ICrashlyticsClient
    {
        /// <summary>
        /// Private, so the only instance is the one created by InstanceLazy.
        /// </summary>
        private DroidCrashlyticsClient() { }
        
        private static readonly Lazy<Crashlytics.ICrashlyticsClient> InstanceLazy =
            new Lazy<Crashlytics.ICrashlyticsClient>(() => new DroidCrashlyticsClient());

        public static Crashlytics.ICrashlyticsClient Instance => InstanceLazy.Value;

        public void Log(string message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.Log(message);
        }

        public void SetUserId(string identifier)
        {
            if (identifier == null) throw new ArgumentNullException(nameof(identifier));
            
            Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetUserId(identifier);
        }
    }
}
