/*
 * Turns bytes from the server into typed response packets. ReadResponse first reads the common
 * header into a generic Packet and checks its protocol version. It then hands the reader to
 * HandleVersion1, which picks a response class by command type and lets that class read the body.
 * The header is then copied onto the result. An unsupported-protocol error also lowers the static
 * LatestVersion setting to FallbackVersion.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Commands = Ralmetra.Core.Comm.Enums.Commands;

namespace Ralmetra.Core.Comm.Packets
{
	/// <summary>
	/// Classs encapsulating basic common logic of response factory for specific client versions and specific platforms
	/// </summary>
	public class ResponseFactory
	{
		/// <summary>
		/// Private constructor: the class is used only through its static methods.
		/// </summary>
		private ResponseFactory()
		{
		}

		/// <summary>
		/// Reads packet from network stream and creates a Packet instance with that data
		/// </summary>
		/// <param name="reader">binary reader from Stream</param>
		/// <returns>Packet or derived instance</returns>
		public static Packet ReadResponse(BinaryReader reader)
		{
			// Reads only the common header; the body stays in the stream for the typed constructor
			// chosen below, so the reader must sit at the start of a packet.
			Packet generic = new Packet(reader);

			Packet messageObject = null;

			// Versions 1 to 14 and 16 to 20 share one handler; 15 and any other value fall to the
			// default and throw before any body is read.
			switch (generic.ProtocolVersion)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
				case 8:
				case 9:
				case 10:
				case 11:
				case 12:
				case 13:
				case 14:
				case 16:
				case 17:
				case 18:
				case 19:
				case 20:
					messageObject = HandleVersion1(reader, generic);
					break;
				default:
					throw new InvalidVersionException("Unknown response protocol version "+generic.ProtocolVersion);
			}

			// Typed constructors read only the body, so header fields are copied from the generic
			// packet here; when HandleVersion1 returned the generic packet itself, from and to are
			// the same object.
			CopyBaseInfo(generic, messageObject);

			//special case - ugly, but haven't found any nice other way... 
			//socket will be disconnected evetually, leaving plugin in a consistent state 
			//(since it's Last Resort, this can be tolerated :D)
			if (messageObject.IsError && ((ErrorResponse)messageObject).Error == Enums.Errors.ERR_UNSUPPORTED_PROTOCOL_VER)
			{
				// LatestVersion is static, so the lowered value stays in effect for all later
				// readers of it in the process; nothing here restores it.
				Enums.ProtocolVersions.LatestVersion = Enums.ProtocolVersions.FallbackVersion;
			}

			return messageObject;
		}

		/// <summary>
		/// Wraps a maintenance message in a MaintenanceResponse without touching any stream.
		/// </summary>
		public static Packet ReadMaintenanceResponse(string message)
		{
			return new MaintenanceResponse(message);
		}

		/// <summary>
		/// Maps the command type to a response class whose constructor reads the body from the
		/// reader. Cases either return directly or assign messageObject and break. Types with no
		/// case, or whose case assigns nothing, fall back to the generic header packet, so the
		/// result is never null.
		/// </summary>
		static Packet HandleVersion1(BinaryReader reader, Packet generic)
		{
			//odd commands - responses
			if (generic.Type % 2 == 1)
			{
				// Any odd type ends here, before the switch; e.g. type 7 yields an ErrorResponse
				// whatever its command name.
				return HandleError1(reader);
			}

			Packet messageObject = null;

			//even commands - responses
			switch ((Commands)generic.Type)
			{
				case Commands.UPD_AVAIL: messageObject = new UpdateAvailableResp(reader); break;
				case Commands.UPD: return new UpdaterUpdateResp(reader);
				case Commands.AUTH_OK: messageObject = new AuthResp(reader); break;
				// LOGOUT_OK, DISCONNECT, CHANGE_DEVICE_CODE_OK and KEEP_ALIVE_OK have no typed
				// class here, so they leave messageObject null and the generic header packet is
				// returned.
				case Commands.LOGOUT_OK: break;
				case Commands.DOC_UPD_OK: messageObject = new DocUpdateResp(reader); break;
				case Commands.DOC_REQ_OK: messageObject = new DocResp(reader); break;
				// These list responses receive the header's Length as well as the reader.
				case Commands.LIST_DOCS_OK: messageObject = new DocListResp(reader, generic.Length); break;
				// Whether sync items are read as dictionaries is decided from the header's packet
				// version, so export and import bodies parse differently across versions.
				case Commands.EXPORT_REQ_OK: messageObject = new ExportResponse(reader, Enums.ProtocolVersions.HandlesDictForSyncItems(generic.PacketVersion)); break;
				case Commands.IMPORT_REQ_OK: messageObject = new ImportResp(reader, Enums.ProtocolVersions.HandlesDictForSyncItems(generic.PacketVersion)); break;
				case Commands.CORE_UPD_AVAIL: messageObject = new CoreUpdateAvailableResp(reader); break;
				case Commands.GET_CORE_UPD_OK: messageObject = new CoreUpdateResp(reader); break;
				case Commands.PLUGIN_UPD_AVAIL: messageObject = new PluginUpdateAvailableResp(reader, generic.Length); break;
				case Commands.GET_PLUGIN_UPD_OK: messageObject = new PluginUpdateResp(reader); break;
				case Commands.LIST_PLUGINS_OK: messageObject = new PluginListResp(reader, generic.Length); break;
				case Commands.PLUGIN_AVAIL: messageObject = new PluginAvailableResp(reader, generic.Length); break;
				case Commands.DOWNLOAD_PLUGIN_OK: messageObject = new PluginDownloadResp(reader); break;
				case Commands.ACTIVATE_OK: messageObject = new ActivateResponse(reader); break;
				case Commands.REGISTER_OK: messageObject = new RegisterResponse(reader); break;
				case Commands.DISCONNECT: break;
				case Commands.UNLIMITED_ACTIVATION_OK: return new ActivationUnlimitedResponse(reader);
				case Commands.UNLIMITED_LOGIN_OK: return new LoginUnlimitedResponse(reader);
				case Commands.IMPORT_USER_FILE_OK: return new ImportUserFileResp(reader);
				case Commands.EXPORT_USER_FILE_OK: return new ExportUserFileResp(reader);
				// Token and device-code recovery responses are given the generic header packet
				// itself alongside the reader.
				case Commands.EXT_AUTH_TOKEN_OK: return new TokenResponse(generic, reader);
				case Commands.SYNC_LIST_REQ_OK: messageObject = new SyncCustomListResp(reader); break;
				case Commands.PAGE_INDEX_OK: messageObject = new PageIndexResp(reader); break;
				case Commands.RECOVER_DEVICE_CODE_OK: return new RecoverDeviceCodeResponse(generic, reader);
				case Commands.CRASH_REPORT_OK: messageObject = new BugReportResp(reader); break;
				case Commands.CATALOGUE_LITE: return new ItemResponse(reader);
				case Commands.CATALOGUE_LITE_ITEM: return new DetailedItemResponse(reader);
				case Commands.CATALOGUE_DOWNLOAD_POST: return new BuyStatusResponse(reader);
				case Commands.CATALOGUE_BUY_WITH_ACCOUNT_INFO: return new AccountInfoBuyResponse(reader);
				case Commands.CATALOGUE_DOWNLOAD_GET: return new BuyAckResponse(reader);
				case Commands.CATALOGUE_ACCOUNT_INFO: return new AccountInfoResponse(reader);
				
				
				case Commands.CATALOGUE_GENRES: return new GenreCountResponse(reader);
				case Commands.CATALOGUE_LITE_PAPER: return new DetailedPaperResponse(reader);
				case Commands.CATALOGUE_ARCHIVE_ISSUES: return new ArchiveIssuesResponse(reader);
				case Commands.CATALOGUE_FRAGMENT_INFO: return new FragmentResponse(reader);
					
				case Commands.BLOCK_DEVICE: return new BlockDeviceResponse(reader);
				case Commands.UNBLOCK_DEVICE: return new UnblockDeviceResponse(reader);
				case Commands.CHANGE_DEVICE_CODE_OK: break;
				case Commands.KEEP_ALIVE_OK: break;
				case Commands.RETRIEVE_DEVICE_CODE_OK: return new RetrieveDeviceCodeResponse(reader);
				case Commands.RETRIEVE_REFERRAL_URL_OK: return new GetReferralUrlResponse(reader);
					
				case Commands.AUDIO_MAPPING_OK: return new AudioMappingResponse(reader);
				case Commands.AUDIO_FILE_OK: return new AudioFileResponse(reader);
				case Commands.TRASH_SYNC_OK: messageObject = new TrashSyncResponse(reader); break;
					
				case Commands.DELETE_ACCOUNT_OK: return new DeleteAccountResponse(reader);
				case Commands.CATALOGUE_DOWNLOAD_NO_WAIT: return new TransactionBegunStatusResponse(reader);
					
				case Commands.GET_BOOKS_TO_DELETE_OK: return new BooksToDeleteResponse(reader);
					
				case Commands.CATALOGUE_NEW_LITE: return new ItemResponseNew(reader);
				case Commands.CATALOGUE_NEW_LITE_ITEM: return new DetailedItemNewResponse(reader);
				case Commands.CATALOGUE_NEW_DOWNLOAD_GET: return new BuyAckNewResponse(reader);
				case Commands.CATALOGUE_NEW_DOWNLOAD_POST: return new BuyStatusNewResponse(reader);
				case Commands.CATALOGUE_NEW_ACCOUNT_INFO: return new AccountInfoNewResponse(reader);
				case Commands.CATALOGUE_NEW_BUY_WITH_ACCOUNT_INFO: return new AccountInfoBuyNewResponse(reader);
				case Commands.CATALOGUE_NEW_ARCHIVE_ISSUES: return new ArchiveIssuesNewResponse(reader);
				case Commands.CATALOGUE_NEW_LITE_PAPER: return new DetailedPaperNewResponse(reader);
					
				case Commands.CATALOGUE_GET_AUDIO: return new GetAudioResponse(reader);
				case Commands.CATALOGUE_GET_AVAILABLE_VOICES: return new AvailableAudioResponse(reader);
				case Commands.CATALOGUE_GET_AUDIO_TOC: return new AudioTocResponse(reader);
				case Commands.CATALOGUE_GET_TTS_REQUEST: return new GetTtsResponse(reader);
	
				//Unlimited Management
				case Commands.CATALOGUE_UNLMGMT_NEW_USER: return new NewUserOfferResponse(reader);
				case Commands.CATALOGUE_UNLMGMT_PACKET_LIST: return new PacketListResponse(reader);
				case Commands.CATALOGUE_UNLMGMT_TRANSACTION: return new ManagementTransactionResponse(reader);

				//Multipackets
				case Commands.CATALOGUE_UNLMGMT_RECYCLE: return new RecycleResponse(reader);
				case Commands.CATALOGUE_UNLMGMT_PROMO_IMAGE: return new PromoImageResponse(reader);
				case Commands.CATALOGUE_UNLMGMT_BANNER_IMAGE_LIST: return new BannerImageListResponse(reader);
			}
			
			//all other are ignored since they're created based on the packet directly in socket
			return messageObject ?? generic;
		}

		/// <summary>
		/// Builds an empty ErrorResponse and reads nothing further from the reader; its header
		/// fields arrive later through CopyBaseInfo in ReadResponse.
		/// </summary>
		static Packet HandleError1(BinaryReader reader)
		{
			return new ErrorResponse();
		}

		/// <summary>
		/// Thin wrapper over Packet.CopyBaseInfo, the step that gives typed responses their header
		/// fields.
		/// </summary>
		static void CopyBaseInfo(Packet from, Packet to)
		{
			Packet.CopyBaseInfo(from, to);
		}
	}
}
