namespace Ralmetra.Events.SignIn
{
    using Core.Utils.Client;

    /// <summary>
    /// Sign-in screen messages; each is a dataless signal.
    /// </summary>
    public static class AppLoginEvents
    {
        /// <summary>The sign-in screen was shown (the login view reattaches its autofill effects).</summary>
        public class AppLoginViewAppeared
        {
            AppLoginViewAppeared() { }
            public static void Publish() {
                EventsHub.Publish(Instance);
            }

            static AppLoginViewAppeared Instance = new ();
        }

        /// <summary>The operator choice was shown.</summary>
        public class OperatorChooseAppeared
        {
            OperatorChooseAppeared() { }
            public static void Publish() {
                EventsHub.Publish(Instance);
            }

            static OperatorChooseAppeared Instance = new ();
        }

        /// <summary>The login form asked for the operator choice.</summary>
        public class OperatorChooseRequested
        {
            OperatorChooseRequested() { }
            public static void Publish() {
                EventsHub.Publish(Instance);
            }

            static OperatorChooseRequested Instance = new ();
        }

        /// <summary>The user signed in from the sign-in screen (the system may keep the typed login).</summary>
        public class AppLoginSuccessful
        {
            AppLoginSuccessful() { }
            public static void Publish() {
                EventsHub.Publish(Instance);
            }

            static AppLoginSuccessful Instance = new ();
        }
    }
}
