/*
 * Describes one registered device and its synchronization timestamps. Its type is recognized from
 * the serial on each access and is left out of serialized data.
 */
using System;
using System.Runtime.Serialization;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Kindle.Common.Db
{
    public sealed class KindleDevice
    {
        public string Serial { get; set; }
        public long DeviceId { get; set; }
        public DateTime LocalRegistrationDate { get; set; }

        public DateTime? LastSynchronizationDate { get; set; }
        public DateTime? LastTrashSyncDate { get; set; }
        public DateTime? LastLicenseDate { get; set; }


        [IgnoreDataMember]
        public KindleType Type => KindleType.Recognize(Serial);

        public long SequenceNumber { get; set; }

        public override string ToString()
        {
            return Type.Name + " [" + Serial + "]";
        }
    }
}
