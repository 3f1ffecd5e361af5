/*
 * Carries the reply to an audio file request as a keyed-field packet. The audiobook id and file
 * index are kept in the inherited field map under keys 100 and 101, not at fixed stream positions.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Audio {
    using System.IO;

    public sealed class AudioFileResponse : AbstractUrlResponse {
        public enum AudioFileFields : ushort {
            AudioId = 100,
            FileIndex = 101,
        }

        /// <summary>
        /// The public constructor stamps the reply's command code. The reader constructor leaves
        /// all decoding to the base class.
        /// </summary>
        public AudioFileResponse() {
            Type = (short)Enums.Commands.AUDIO_FILE_OK;
        }

        internal AudioFileResponse(BinaryReader reader) : base(reader) {
        }

        public long AudiobookId {
            get {
                return GetLong(AudioFileFields.AudioId);
            }
            set {
                PutLong(AudioFileFields.AudioId, value);
            }
        }

        public int FileIndex {
            get {
                return GetInt(AudioFileFields.FileIndex);
            }
            set {
                PutInt(AudioFileFields.FileIndex, value);
            }
        }
    }
}
