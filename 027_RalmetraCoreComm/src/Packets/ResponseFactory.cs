using System;
using System.IO;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using IRe = Ralmetra.Core.Comm.Enums.Commands;

namespace Ralmetra.Core.Comm.Packets
{
	/// <summary>
	/// Classs encapsulating basic common logic of response factory for specific client versions and specific platforms
	/// </summary>
	public class ResponseFactory
	{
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
			Packet generic = new Packet(reader);

			Packet messageObject = null;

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

			CopyBaseInfo(generic, messageObject);

			//special case - ugly, but haven't found any nice other way... 
			//socket will be disconnected evetually, leaving plugin in a consistent state 
			//(since it's Last Resort, this can be tolerated :D)
			if (messageObject.IsError && ((ErrorResponse)messageObject).Error == Enums.Errors.ERR_UNSUPPORTED_PROTOCOL_VER)
			{
				Enums.ProtocolVersions.LatestVersion = Enums.ProtocolVersions.FallbackVersion;
			}

			return messageObject;
		}

		public static Packet ReadMaintenanceResponse(string message)
		{
			return new MaintenanceResponse(message);
		}

		static Packet HandleVersion1(BinaryReader reader, Packet generic)
		{
			//odd commands - responses
			if (generic.Type % 2 == 1)
			{
				return HandleError1(reader);
			}

			Packet messageObject = null;

			//even commands - responses
			switch ((IRe)generic.Type)
			{
				case IRe.UPD_AVAIL: messageObject = new UpdateAvailableResp(reader); break;
				case IRe.UPD: return new UpdaterUpdateResp(reader);
				case IRe.AUTH_OK: messageObject = new AuthResp(reader); break;
				case IRe.LOGOUT_OK: break;
				case IRe.DOC_UPD_OK: messageObject = new DocUpdateResp(reader); break;
				case IRe.DOC_REQ_OK: messageObject = new DocResp(reader); break;
				case IRe.LIST_DOCS_OK: messageObject = new DocListResp(reader, generic.Length); break;
				case IRe.EXPORT_REQ_OK: messageObject = new ExportResponse(reader, Enums.ProtocolVersions.HandlesDictForSyncItems(generic.PacketVersion)); break;
				case IRe.IMPORT_REQ_OK: messageObject = new ImportResp(reader, Enums.ProtocolVersions.HandlesDictForSyncItems(generic.PacketVersion)); break;
				case IRe.CORE_UPD_AVAIL: messageObject = new CoreUpdateAvailableResp(reader); break;
				case IRe.GET_CORE_UPD_OK: messageObject = new CoreUpdateResp(reader); break;
				case IRe.PLUGIN_UPD_AVAIL: messageObject = new PluginUpdateAvailableResp(reader, generic.Length); break;
				case IRe.GET_PLUGIN_UPD_OK: messageObject = new PluginUpdateResp(reader); break;
				case IRe.LIST_PLUGINS_OK: messageObject = new PluginListResp(reader, generic.Length); break;
				case IRe.PLUGIN_AVAIL: messageObject = new PluginAvailableResp(reader, generic.Length); break;
				case IRe.DOWNLOAD_PLUGIN_OK: messageObject = new PluginDownloadResp(reader); break;
				case IRe.ACTIVATE_OK: messageObject = new ActivateResponse(reader); break;
				case IRe.REGISTER_OK: messageObject = new RegisterResponse(reader); break;
				case IRe.DISCONNECT: break;
				case IRe.UNLIMITED_ACTIVATION_OK: return new ActivationUnlimitedResponse(reader);
				case IRe.UNLIMITED_LOGIN_OK: return new LoginUnlimitedResponse(reader);
				case IRe.IMPORT_USER_FILE_OK: return new ImportUserFileResp(reader);
				case IRe.EXPORT_USER_FILE_OK: return new ExportUserFileResp(reader);
				case IRe.EXT_AUTH_TOKEN_OK: return new TokenResponse(generic, reader);
				case IRe.SYNC_LIST_REQ_OK: messageObject = new SyncCustomListResp(reader); break;
				case IRe.PAGE_INDEX_OK: messageObject = new PageIndexResp(reader); break;
				case IRe.RECOVER_DEVICE_CODE_OK: return new RecoverDeviceCodeResponse(generic, reader);
				case IRe.CRASH_REPORT_OK: messageObject = new BugReportResp(reader); break;
				case IRe.CATALOGUE_LITE: return new ItemResponse(reader);
				case IRe.CATALOGUE_LITE_ITEM: return new DetailedItemResponse(reader);
				case IRe.CATALOGUE_DOWNLOAD_POST: return new BuyStatusResponse(reader);
				case IRe.CATALOGUE_BUY_WITH_ACCOUNT_INFO: return new AccountInfoBuyResponse(reader);
				case IRe.CATALOGUE_DOWNLOAD_GET: return new BuyAckResponse(reader);
				case IRe.CATALOGUE_ACCOUNT_INFO: return new AccountInfoResponse(reader);
				
				
				case IRe.CATALOGUE_GENRES: return new GenreCountResponse(reader);
				case IRe.CATALOGUE_LITE_PAPER: return new DetailedPaperResponse(reader);
				case IRe.CATALOGUE_ARCHIVE_ISSUES: return new ArchiveIssuesResponse(reader);
				case IRe.CATALOGUE_FRAGMENT_INFO: return new FragmentResponse(reader);
					
				case IRe.BLOCK_DEVICE: return new BlockDeviceResponse(reader);
				case IRe.UNBLOCK_DEVICE: return new UnblockDeviceResponse(reader);
				case IRe.CHANGE_DEVICE_CODE_OK: break;
				case IRe.KEEP_ALIVE_OK: break;
				case IRe.RETRIEVE_DEVICE_CODE_OK: return new RetrieveDeviceCodeResponse(reader);
				case IRe.RETRIEVE_REFERRAL_URL_OK: return new GetReferralUrlResponse(reader);
					
				case IRe.AUDIO_MAPPING_OK: return new AudioMappingResponse(reader);
				case IRe.AUDIO_FILE_OK: return new AudioFileResponse(reader);
				case IRe.TRASH_SYNC_OK: messageObject = new TrashSyncResponse(reader); break;
					
				case IRe.DELETE_ACCOUNT_OK: return new DeleteAccountResponse(reader);
				case IRe.CATALOGUE_DOWNLOAD_NO_WAIT: return new TransactionBegunStatusResponse(reader);
					
				case IRe.GET_BOOKS_TO_DELETE_OK: return new BooksToDeleteResponse(reader);
					
				case IRe.CATALOGUE_NEW_LITE: return new ItemResponseNew(reader);
				case IRe.CATALOGUE_NEW_LITE_ITEM: return new DetailedItemNewResponse(reader);
				case IRe.CATALOGUE_NEW_DOWNLOAD_GET: return new BuyAckNewResponse(reader);
				case IRe.CATALOGUE_NEW_DOWNLOAD_POST: return new BuyStatusNewResponse(reader);
				case IRe.CATALOGUE_NEW_ACCOUNT_INFO: return new AccountInfoNewResponse(reader);
				case IRe.CATALOGUE_NEW_BUY_WITH_ACCOUNT_INFO: return new AccountInfoBuyNewResponse(reader);
				case IRe.CATALOGUE_NEW_ARCHIVE_ISSUES: return new ArchiveIssuesNewResponse(reader);
				case IRe.CATALOGUE_NEW_LITE_PAPER: return new DetailedPaperNewResponse(reader);
					
				case IRe.CATALOGUE_GET_AUDIO: return new GetAudioResponse(reader);
				case IRe.CATALOGUE_GET_AVAILABLE_VOICES: return new AvailableAudioResponse(reader);
				case IRe.CATALOGUE_GET_AUDIO_TOC: return new AudioTocResponse(reader);
				case IRe.CATALOGUE_GET_TTS_REQUEST: return new GetTtsResponse(reader);
	
				//Unlimited Management
				case IRe.CATALOGUE_UNLMGMT_NEW_USER: return new NewUserOfferResponse(reader);
				case IRe.CATALOGUE_UNLMGMT_PACKET_LIST: return new PacketListResponse(reader);
				case IRe.CATALOGUE_UNLMGMT_TRANSACTION: return new ManagementTransactionResponse(reader);

				//Multipackets
				case IRe.CATALOGUE_UNLMGMT_RECYCLE: return new RecycleResponse(reader);
				case IRe.CATALOGUE_UNLMGMT_PROMO_IMAGE: return new PromoImageResponse(reader);
				case IRe.CATALOGUE_UNLMGMT_BANNER_IMAGE_LIST: return new BannerImageListResponse(reader);
			}
			
			//all other are ignored since they're created based on the packet directly in socket
			return messageObject ?? generic;
		}

		static Packet HandleError1(BinaryReader reader)
		{
			return new ErrorResponse();
		}

		static void CopyBaseInfo(Packet from, Packet to)
		{
			Packet.CopyBaseInfo(from, to);
		}
	}
}
