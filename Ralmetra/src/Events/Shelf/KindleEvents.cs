using Optional;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Domain;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Shelf.Kindle.CheckConnection;

namespace Ralmetra.Events.Shelf
{
    /// <summary>
    /// Messages of the Kindle setup wizard's steps.
    /// </summary>
    public static class KindleEvents
    {
        /// <summary>
        /// A Kindle setup step found no network or the server failed: the wizard shows the check
        /// connection step, which repeats RetryAction once the user retries.
        /// </summary>
        public class CheckConnectionRequested
        {
            private CheckConnectionRequested(NetworkRestoredKindleAction retryAction, Option<KindleDeviceInfo> kindleInfo, Option<string> customMessage)
            {
                RetryAction = retryAction;
                KindleInfo = kindleInfo;
                CustomMessage = customMessage;
            }

            public NetworkRestoredKindleAction RetryAction { get; }

            /// <summary>
            /// The device to activate again; none when the action needs no device.
            /// </summary>
            public Option<KindleDeviceInfo> KindleInfo { get; }

            /// <summary>
            /// Shown instead of the step's default title.
            /// </summary>
            public Option<string> CustomMessage { get; }

            public static void Publish(NetworkRestoredKindleAction retryAction, KindleDeviceInfo kindleInfo = null, string message = null) =>
                EventsHub.Publish(new CheckConnectionRequested(retryAction, kindleInfo.SomeNotNull(), message.SomeNotNull()));
        }

        /// <summary>
        /// The network is back: activate this device again.
        /// </summary>
        public class RetryActivateDevice
        {
            private RetryActivateDevice(KindleDeviceInfo kindleInfo)
            {
                KindleInfo = kindleInfo;
            }

            public KindleDeviceInfo KindleInfo { get; }

            public static void Publish(KindleDeviceInfo kindleInfo) => EventsHub.Publish(new RetryActivateDevice(kindleInfo));
        }

        /// <summary>
        /// The network is back: recycle the device slot again.
        /// </summary>
        public class RetryRecycleDevice
        {
            private static readonly RetryRecycleDevice Instance = new();

            private RetryRecycleDevice()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The network is back: refresh the subscription state after a recycle again.
        /// </summary>
        public class RetryRefreshUnlimitedState
        {
            private static readonly RetryRefreshUnlimitedState Instance = new();

            private RetryRefreshUnlimitedState()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The Kindle is attached: the wizard goes on to picking its folder.
        /// </summary>
        public class NavigateToPickDirectoryRequested
        {
            private static readonly NavigateToPickDirectoryRequested Instance = new();

            private NavigateToPickDirectoryRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// A setup step shows its error panel; the wizard hides its step description meanwhile.
        /// </summary>
        public class CreatorErrorOccured
        {
            private static readonly CreatorErrorOccured Instance = new();

            private CreatorErrorOccured()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The Kindle setup asks to be closed.
        /// </summary>
        public class ConfigureKindleCloseRequested
        {
            private static readonly ConfigureKindleCloseRequested Instance = new();

            private ConfigureKindleCloseRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The device is activated and recorded as the user's Kindle.
        /// </summary>
        public class DeviceConfigured
        {
            private static readonly DeviceConfigured Instance = new();

            private DeviceConfigured()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The account has no free device slot for the Kindle: the wizard offers to recycle one, then
        /// activates with this payload's device.
        /// </summary>
        public class RecycleDeviceRequested
        {
            private RecycleDeviceRequested(IKindleActivationPayload payload)
            {
                Payload = payload;
            }

            public IKindleActivationPayload Payload { get; }

            public static void Publish(IKindleActivationPayload payload) => EventsHub.Publish(new RecycleDeviceRequested(payload));
        }
    }
}
