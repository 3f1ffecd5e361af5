/*
 * Describes the link between an ebook version and an audiobook as a keyed-field packet. Each
 * property reads or writes one entry of the inherited field map, keyed by an AudioMappingFields
 * value from 100 to 107. The public constructor sets the command code for a new reply. The reader
 * constructor lets the base class parse the map, and after that every property reads from it.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Audio {
    using System;
    using System.IO;

    public sealed class AudioMappingResponse : AbstractUrlResponse {
        /// <summary>
        /// These numeric values are the map keys the properties pass to the base getters and
        /// setters. Changing one moves its property to a different entry, so an existing map no
        /// longer returns the same value for it.
        /// </summary>
        public enum AudioMappingFields : ushort {
            EbookId = 100,
            EbookVersion = 101,
            AudioId = 102,
            IsDefault = 103,
            MappingId = 104,
            IsArtificial = 105,
            VoiceName = 106,
            TotalDuration = 107
        }

        public AudioMappingResponse() {
            Type = (short)Enums.Commands.AUDIO_MAPPING_OK;
        }

        internal AudioMappingResponse(BinaryReader reader) : base(reader) {
        }

        public long AudiobookId {
            get {
                return GetLong(AudioMappingFields.AudioId);
            }
            set {
                PutLong(AudioMappingFields.AudioId, value);
            }
        }

        public long EbookId {
            get {
                return GetLong(AudioMappingFields.EbookId);
            }
            set {
                PutLong(AudioMappingFields.EbookId, value);
            }
        }

        public long EbookVersion {
            get {
                return GetLong(AudioMappingFields.EbookVersion);
            }
            set {
                PutLong(AudioMappingFields.EbookVersion, value);
            }
        }

        public long MappingId {
            get {
                return GetLong(AudioMappingFields.MappingId);
            }
            set {
                PutLong(AudioMappingFields.MappingId, value);
            }
        }

        /// <summary>
        /// Both flags are stored through PutBool and GetBool, under keys 103 and 105.
        /// </summary>
        public bool IsDefaultMapping {
            get {
                return GetBool(AudioMappingFields.IsDefault);
            }
            set {
                PutBool(AudioMappingFields.IsDefault, value);
            }
        }

        public bool IsArtificialVoice {
            get {
                return GetBool(AudioMappingFields.IsArtificial);
            }
            set {
                PutBool(AudioMappingFields.IsArtificial, value);
            }
        }

        public string VoiceName {
            get {
                return GetString(AudioMappingFields.VoiceName);
            }
            set {
                PutString(AudioMappingFields.VoiceName, value);
            }
        }

        /// <summary>
        /// Duration is stored as whole milliseconds in a long, so the setter drops any fractional
        /// millisecond. For example, 90.5 s is stored as 90500, and 1.2345 ms is stored as 1.
        /// </summary>
        public TimeSpan AudioDuration {
            get {
                return TimeSpan.FromMilliseconds(GetLong(AudioMappingFields.TotalDuration));
            }
            set {
                PutLong(AudioMappingFields.TotalDuration, (long)value.TotalMilliseconds);
            }
        }


    }
}
