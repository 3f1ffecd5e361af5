/*
 * Immutable carrier that bundles an activation response, a device serial number and a dat file
 * path for the activation workflow. Instances come only from the static Create method, whose
 * private constructor rejects a null response, a null serial number, or a null or empty path with
 * ArgumentNullException.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Data;
using System;

namespace Ralmetra.Kindle.Domain
{
    public class KindleActivationPayload : IKindleActivationPayload
    {
        private KindleActivationPayload(ActivationUnlimitedResponse response, KindleDeviceSerialNumber serialNumber, string datFilePath)
        {
            if (string.IsNullOrEmpty(datFilePath))
            {
                throw new ArgumentNullException(nameof(datFilePath));
            }

            DatFilePath = datFilePath;
            Response = response ?? throw new ArgumentNullException(nameof(response));
            SerialNumber = serialNumber ?? throw new ArgumentNullException(nameof(serialNumber));
        }

        public ActivationUnlimitedResponse Response { get; }
        public KindleDeviceSerialNumber SerialNumber { get; }
        public string DatFilePath { get; }
        /// <summary>
        /// The public factory is the only way to build an instance, so every payload has passed the
        /// constructor's checks.
        /// </summary>
        public static KindleActivationPayload Create(ActivationUnlimitedResponse response, KindleDeviceSerialNumber serialNumber, string datFilePath)
        {
            return new KindleActivationPayload(response, serialNumber, datFilePath);
        }
    }
}
