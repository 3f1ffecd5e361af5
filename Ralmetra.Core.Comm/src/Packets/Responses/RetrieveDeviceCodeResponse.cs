/*
 * Carries a list of serial strings as one JSON-encoded string under the Serials dictionary key.
 * The getter decodes it on every read, and the setter re-encodes it on every write.
 */
using Newtonsoft.Json;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses
{
    public sealed class RetrieveDeviceCodeResponse : AbstractDictionaryPacket
    {
        enum Fields : ushort
        {
            Serials,
        }

        public RetrieveDeviceCodeResponse()
        {
            Type = 0x4018;
        }

        internal RetrieveDeviceCodeResponse(BinaryReader reader)
            : base(reader)
        {
        }

        public string[] MatchedSerials
        {
            get
            {
                var json = GetString((ushort)Fields.Serials);
                // A missing or whitespace-only entry reads back as an empty array rather than
                // null.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new string[] { };
                }

                return JsonConvert.DeserializeObject<string[]>(json);
            }
            set
            {
                // Assigning null stores the JSON text null, which the getter then deserializes to
                // null rather than an empty array.
                PutString((ushort)Fields.Serials, JsonConvert.SerializeObject(value));
            }
        }
    }
}
