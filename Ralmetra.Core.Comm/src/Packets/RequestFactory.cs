/*
 * Turns an incoming request stream into a concrete request packet. A generic Packet, or an
 * HttpPacket on the HTTP path, first reads the header from the reader. ReadSpecificPacket then
 * picks a handler from the header's protocol version, and HandleVersion1 or HandleVersion4 picks
 * the request class from the command code. That class reads the rest of the body from the same
 * reader. The header values are then copied onto the result, and an EndOfStreamException raised
 * while building it is rethrown as InvalidVersionException carrying the header's version.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Ralmetra.Core.Comm.Exceptions;
using System.Collections.Specialized;

namespace Ralmetra.Core.Comm.Packets
{
    /// <summary>
    /// Has only static members and a private constructor, so no instance of it can be created from
    /// outside.
    /// </summary>
    public class RequestFactory
    {
        private RequestFactory() { }

        /// <summary>
        /// Reads the 10-byte header, then builds the packet type for its version and command from
        /// the rest of the stream.
        /// </summary>
        public static Packet ReadBinaryRequest(BinaryReader reader)
        {
            // The header is read outside the try, so an EndOfStreamException while reading the
            // header itself is not wrapped; only failures after the header is known are turned
            // into InvalidVersionException.
            Packet generic = new Packet(reader);
            
            try
            {
                return ReadSpecificPacket(generic, reader);
            }
            catch (EndOfStreamException eof)
            {
                // The original EndOfStreamException stays as the inner exception, and
                // RequestVersion reports the version taken from the header that was already read.
                throw new InvalidVersionException("failed to read packet", eof) { RequestVersion = generic.ProtocolVersion };
            }
        }

        public static Packet ReadHttpRequest(BinaryReader reader, NameValueCollection headers)
        {
            // Same flow as the binary path, but the header is read into an HttpPacket so the HTTP
            // headers can be attached to it.
            HttpPacket generic = new HttpPacket(reader);

            try
            {
                // Headers are set before dispatch; the specific packet returned does not keep them
                // unless it is this same packet.
                generic.Headers = headers;
                return ReadSpecificPacket(generic, reader);
            }
            catch (EndOfStreamException eof)
            {
                // Wrapped the same way as in ReadBinaryRequest, with the HTTP header's version
                // reported.
                throw new InvalidVersionException("failed to read HTTP packet", eof) { RequestVersion = generic.ProtocolVersion };
            }
        }

        private static Packet ReadSpecificPacket(Packet generic, BinaryReader reader)
        {
            // Every case either assigns p or throws, and the handlers never return null, so p is
            // always set when CopyBaseInfo runs.
            Packet p = null;

            // The header version is not range-checked when read, so out-of-range values reach the
            // default case.
            switch (generic.ProtocolVersion)
            {
                // V1 to V3 go straight to the command table with no version-specific handling.
                case (int)Enums.Versions.V1:
                case (int)Enums.Versions.V2:
                case (int)Enums.Versions.V3:
                    p = HandleVersion1(reader, generic);
                    break;

                // V4 through V20 all share HandleVersion4. For example, a V7 header with the AUTH
                // command yields AuthRequestV4, and any other command goes through the V1 table.
                case (int)Enums.Versions.V4:
                case (int)Enums.Versions.V5:
                case (int)Enums.Versions.V6:
                case (int)Enums.Versions.V7:
                case (int)Enums.Versions.V8:
                case (int)Enums.Versions.V9:
                case (int)Enums.Versions.V10:
                case (int)Enums.Versions.V11:
                case (int)Enums.Versions.V12:
                case (int)Enums.Versions.V13:
                case (int)Enums.Versions.V14:
                case (int)Enums.Versions.V15:
                case (int)Enums.Versions.V16:
                case (int)Enums.Versions.V17:
                case (int)Enums.Versions.V18:
                case (int)Enums.Versions.V19:
                case (int)Enums.Versions.V20:
                    p = HandleVersion4(reader, generic);
                    break;

                default:
                    // RequestVersion is set to the rejected value as well as being put in the
                    // message.
                    throw new InvalidVersionException("Unknown request protocol version " + generic.ProtocolVersion) { RequestVersion = generic.ProtocolVersion };
            }

            // The specific packet's own reading does not set the header, so it is copied from the
            // generic one; Length is also written through its setter.
            CopyBaseInfo(generic, p);
            // The result can be the generic packet itself, after an unknown command or DISCONNECT,
            // and then the header is copied onto its own object.
            return p;
        }

        private static Packet HandleVersion1(BinaryReader reader, Packet generic)
        {
            // Unknown command codes fall through and return the generic header-only packet.
            Packet packet = generic;

            // The raw int Type is cast to Commands without checking that it is defined; a code
            // with no case leaves packet as the generic one.
            switch ((Enums.Commands)generic.Type)
            {

                #region VER1

                case Enums.Commands.LOGOUT: packet = new Ralmetra.Core.Comm.Packets.Requests.LogoutRequest(reader); break;
                case Enums.Commands.LOGOUT_CONFIRM: packet = new Ralmetra.Core.Comm.Packets.Requests.LogoutConfirmRequest(reader); break;
                case Enums.Commands.LOGOUT_CONFIRM_NEW: packet = new Ralmetra.Core.Comm.Packets.Requests.LogoutRequestNew(reader); break;
                case Enums.Commands.DOC_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.DocRequest(reader); break;
                case Enums.Commands.DOC_PART_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.DocPartsRequest(reader); break;
                case Enums.Commands.DOC_UPD_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.DocUpdateRequest(reader); break;
                // These list requests are given the header length, as their body size is taken
                // from it.
                case Enums.Commands.LIST_DOCS_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.DocListRequest(reader, generic.Length); break;

                // Whether sync items use the dictionary format depends on the request version.
                case Enums.Commands.EXPORT_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.ExportRequest(reader, Enums.ProtocolVersions.HandlesDictForSyncItems(generic.PacketVersion)); break;
                case Enums.Commands.IMPORT_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.ImportRequest(reader); break;
                case Enums.Commands.EXPORT_USER_FILE_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.ExportUserFileReq(reader); break;
                case Enums.Commands.PAGE_INDEX_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.PageIndexRequest(reader); break;
                case Enums.Commands.IMPORT_USER_FILE_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.ImportUserFileReq(reader); break;

                // Unlike most constructors here, ActivateRequest and RegistrationRequestExt also
                // receive the header's PacketVersion as well as the reader.
                case Enums.Commands.ACTIVATE_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.ActivateRequest(reader, generic.PacketVersion); break;

                case Enums.Commands.REGISTER_REQ_EXT: packet = new Ralmetra.Core.Comm.Packets.Requests.RegistrationRequestExt(reader, generic.PacketVersion); break;

                // ExtAuthRequest is handed the generic header packet itself rather than values
                // taken from it.
                case Enums.Commands.EXT_AUTH_ACTIVATION: packet = new Ralmetra.Core.Comm.Packets.Requests.ExtAuthRequest(generic, reader); break;

                case Enums.Commands.MERGE_ACCOUNTS_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.MergeAccountRequest(reader); break;
                case Enums.Commands.AUTH_REQ_NEW: packet = new Ralmetra.Core.Comm.Packets.Requests.LoginRequest(reader); break;

                case Enums.Commands.AUTH_NO_DEVICE: packet = new Ralmetra.Core.Comm.Packets.Requests.LoginWithoutDeviceRequest(reader); break;

                case Enums.Commands.AUDIO_MAPPING_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.Audio.AudioMappingRequest(reader); break;
                case Enums.Commands.AUDIO_FILE_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.Audio.AudioFileRequest(reader); break;

                // As with DocListRequest, the header length is passed on along with the reader.
                case Enums.Commands.LIST_PLUGINS: packet = new Ralmetra.Core.Comm.Packets.Requests.PluginListRequest(reader, generic.Length); break;
                case Enums.Commands.PLUGIN_UPD_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.PluginUpdateRequest(reader); break;
                case Enums.Commands.GET_PLUGIN_UPD: packet = new Ralmetra.Core.Comm.Packets.Requests.PluginGetUpdateRequest(reader); break;
                case Enums.Commands.GET_PLUGIN: packet = new Ralmetra.Core.Comm.Packets.Requests.PluginGetRequest(reader); break;
                case Enums.Commands.DOWNLOAD_PLUGIN: packet = new Ralmetra.Core.Comm.Packets.Requests.DownloadPluginRequest(reader); break;

                case Enums.Commands.TRASH_SYNC_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.Trash.TrashSyncRequest(reader); break;
                case Enums.Commands.CRASH_REPORT: packet = new Ralmetra.Core.Comm.Packets.Requests.BugReportRequest(reader); break;

                case Enums.Commands.SYNC_LIST_REQ: packet = new Ralmetra.Core.Comm.Packets.Requests.SyncCustomListReq(reader); break;

                // DISCONNECT has no body; the generic packet is returned as is.
                case Enums.Commands.DISCONNECT: packet = generic; break;

                #endregion

                #region VER3

                // The VER region labels do not limit anything: this switch is reached for every
                // version from V1 to V20, so these commands are accepted under a V1 header too.
                case Enums.Commands.RECOVER_DEVICE_CODE: packet = new Ralmetra.Core.Comm.Packets.Requests.RecoverDeviceCodeRequest(reader, false); break;
                case Enums.Commands.BLOCK_DEVICE: packet = new Ralmetra.Core.Comm.Packets.Requests.BlockDeviceRequest(reader); break;
                case Enums.Commands.UNBLOCK_DEVICE: packet = new Ralmetra.Core.Comm.Packets.Requests.UnblockDeviceRequest(reader); break;

                case Enums.Commands.KEEP_ALIVE: packet = new Ralmetra.Core.Comm.Packets.Requests.KeepAliveRequest(reader); break;

                #endregion

                #region VER4

                case Enums.Commands.CHANGE_DEVICE_CODE: packet = new Ralmetra.Core.Comm.Packets.Requests.ChangeDeviceCodeRequest(reader); break;
                case Enums.Commands.CHANGE_DEVICE_CODE_OK: packet = new Ralmetra.Core.Comm.Packets.Requests.RetrieveDeviceCodeRequest(reader); break;

                #endregion

                #region VER5

                case Enums.Commands.RETRIEVE_DEVICE_CODE_OK: packet = new Ralmetra.Core.Comm.Packets.Requests.GetReferralUrlRequest(reader); break;

                #endregion

                // Placed outside the regions but handled by the same switch, so it is accepted
                // under every supported version.
                case Enums.Commands.GET_BOOKS_TO_DELETE: packet = new Ralmetra.Core.Comm.Packets.Requests.BooksToDeleteRequest(reader); break;
            }

            return packet;
        }

        private static Packet HandleVersion4(BinaryReader reader, Packet generic)
        {
            // From V4 on, only the old AUTH command (which AuthRequestV4 sends) reads a different
            // layout; all other commands, LoginRequest's AUTH_REQ_NEW among them, use the V1 table.
            if (generic.Type != (int)Enums.Commands.AUTH) return HandleVersion1(reader, generic);

            // Built only from the reader; its header fields come from CopyBaseInfo, which runs
            // after this returns to ReadSpecificPacket.
            return new Ralmetra.Core.Comm.Version_4.Packets.Requests.AuthRequestV4(reader);
        }

        private static void CopyBaseInfo(Packet from, Packet to)
        {
            // Delegates to Packet.CopyBaseInfo with the same argument order, source first and
            // target second.
            Packet.CopyBaseInfo(from, to);
        }
    }
}
