/*
 * Describes a device registering for push: its push identifier, operating system, form factor and
 * the protocol version it supports. The public constructor validates the identifier and defaults
 * the version to Initial, while the private one is there for deserializers and skips that check.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ralmetra.Core.Comm.Push
{
    [DataContract]
    public sealed class PushRegistration
    {
        [DataMember]
        public string PushId { get; private set; }
        [DataMember]
        public PushProtocol SupportedPushVersion { get; private set; }
        [DataMember]
        public DeviceOs Os { get; private set; }
        [DataMember]
        public DeviceKind Kind { get; private set; }
        /// <summary>
        /// Settable and not validated; it stays null unless assigned.
        /// </summary>
        [DataMember]
        public string[] Imsi { get; set; }

        // used by serialization
        [JsonConstructor]
        private PushRegistration()
        { }

        public PushRegistration(string pushId, DeviceOs os, DeviceKind kind, PushProtocol supportedVersion = PushProtocol.Initial)
        {
            if(string.IsNullOrWhiteSpace(pushId))
                throw new ArgumentNullException(nameof(pushId));

            PushId = pushId;
            SupportedPushVersion = supportedVersion;
            Os = os;
            Kind = kind;
        }

        /// <summary>
        /// Produces, for example, "protocol=Initial, OS=Android, Kind=Phone abc", with PushId
        /// following Kind without a comma.
        /// </summary>
        public override string ToString()
        {
            return $"protocol={SupportedPushVersion}, OS={Os}, Kind={Kind} {PushId}";
        }
    }
}
