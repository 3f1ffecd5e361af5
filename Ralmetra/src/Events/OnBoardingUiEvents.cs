using Ralmetra.Controls.OnBoarding;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    public static partial class UiEvents
    {
        /// <summary>
        /// An onboarding hint has finished appearing on screen.
        /// </summary>
        public class OnBoardingShown
        {
            public OnBoardingKind Kind { get; }

            private OnBoardingShown(OnBoardingKind kind)
            {
                Kind = kind;
            }

            public static void Publish(OnBoardingKind kind) => EventsHub.Publish(new OnBoardingShown(kind));
        }

        /// <summary>
        /// The onboarding hint on screen was reset (closed without being kept).
        /// </summary>
        public class OnBoardingReset
        {
            private static readonly OnBoardingReset Instance = new();

            private OnBoardingReset()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
