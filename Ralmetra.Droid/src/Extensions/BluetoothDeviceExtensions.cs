/*
 * Reports facts about an Android Bluetooth device: whether its class marks it as car audio or
 * hands-free, whether it is currently connected, and the name of its device class. Each method
 * throws on a null device. A missing BluetoothClass gives false or an empty string instead of an
 * exception.
 */
namespace Ralmetra.Droid.Extensions
{
    #region Usings

    using System;
    using global::Android.Bluetooth;
    using Optional;
    using Ralmetra.Core.Utils.Client.Extensions;

    #endregion

    public static class BluetoothDeviceExtensions
    {
        #region Fields

        private const string Tag = nameof(BluetoothDeviceExtensions);
        /// <summary>
        /// Name of the Java method that IsConnected looks up by reflection on the device's runtime
        /// class.
        /// </summary>
        private const string IsConnectedMethodName = "isConnected";

        #endregion

        #region Methods

        public static bool IsCarAudio(this BluetoothDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // A hands-free device also counts as car audio. A null BluetoothClass becomes None, so
            // the result is false.
            return device.BluetoothClass.SomeNotNull().Map(x => x.DeviceClass == DeviceClass.AudioVideoCarAudio || x.DeviceClass == DeviceClass.AudioVideoHandsfree).ValueOr(false);
        }

        public static bool IsConnected(this BluetoothDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            try
            {
                // The lookup passes no parameter types. Any failure (method not found, invocation
                // error, failed cast of the result) is caught below, logged at debug level, and
                // reported as not connected.
                var method = device.Class.GetMethod(IsConnectedMethodName, Array.Empty<Java.Lang.Class>());

                return (bool)method.Invoke(device, Array.Empty<Java.Lang.Object>());
            }
            catch (Exception ex)
            {
                Tag.LogDebug($"BluetoothDevice IsConnected exception {ex}");

                return false;
            }
        }

        public static string GetKind(this BluetoothDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // Returns the DeviceClass enum name, or an empty string when the device has no
            // BluetoothClass.
            return device.BluetoothClass.SomeNotNull().Map(x => x.DeviceClass.ToString()).ValueOr(string.Empty);
        }

        #endregion
    }
}
