using System;
using System.Collections.Generic;
using System.IO;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

namespace Ralmetra.Core.Comm.Client
{
    /// Connection to the sync/update/core server
    public interface ICoreConnection : IDisposable
    {
        /// <summary>
        /// Requests a token for the user and device at the given level from an external service
        /// domain.
        /// </summary>
        TokenResponse RequestToken(string username, byte[] deviceCode, Domain externalServiceName, TokenLevel lvl);
        ActivateResponse ActivateDevice_old(byte[] user, byte[] pass, byte[] deviceCode);
        LoginUnlimitedResponse Deactivate(string username, string password, byte[] deviceCode, Domain externalServiceName);
        AbstractUnlimitedResponse MergeAccounts(MergeAccountRequest req);
        ActivationUnlimitedResponse ActivateDevice(byte[] user, byte[] pass, byte[] deviceCode);
        /// <summary>
        /// Token-based activation; serviceUsername may be left out and is then null.
        /// </summary>
        ActivationUnlimitedResponse ActivateDevice(byte[] deviceCode, string token, Domain externalServiceName, string serviceUsername = null);

        /// <returns>-1 if we're already up to date / version of the available update</returns>
        long CheckUpdaterUpdate(long coreVer, long updVer, long devId);

        /// <summary>
        /// Returns book sync items for the submitted sync data.
        /// </summary>
        AbstractBookSyncItem[] Export(List<AbstractSyncItem> data);
        int ExportUserFile(Stream input, uint len);
        DataStreamInfo GetDocument(long docId, long reqVer);
        /// <summary>
        /// Same as the two-argument overload, but also hands back the DocResp through the out
        /// parameter.
        /// </summary>
        DataStreamInfo GetDocument(long docId, long reqVer, out DocResp dr);
        /// <summary>
        /// Fetches a document by URL from the DRM server for the given device and platform.
        /// </summary>
        DataStreamInfo GetDocumentFromDrmServer(string url, long dev, string platform);
        DataStreamInfo GetPageIndex(long id, long ver);
        SyncCustomListResp GetSyncList(SyncItemId[] ids, CustomSyncType type);
        /// <summary>
        /// isAutoSync marks the sync as automatic or not; the two-argument overload passes no such
        /// flag.
        /// </summary>
        SyncCustomListResp GetSyncList(SyncItemId[] ids, CustomSyncType type, bool isAutoSync);

        /// <summary>
        /// prevVersion is the version the client already has, for a fetch from the DRM server.
        /// </summary>
        DataStreamInfo GetUpdateFromDrmServer(string url, long prevVersion, long dev, string platform);

        /// <param name="reqVersion">0 for current</param>
        /// <returns>Information about updater</returns>
        AppDataStreamInfo GetUpdaterUpdate(long reqVersion, long currVersion, long devId);

        AbstractSyncItem[] Import(ImportRequest req);
        ImportUserFileResp ImportUserFile(long itemId, long appId, long appVer, DateTime lastModified);
        List<AbstractListItem> ListDocuments(List<AbstractQueryFilter> filterData);

        /// <summary>
        /// osVersion is optional and is null when left out; the overload below takes a prepared
        /// LoginRequest.
        /// </summary>
        LoginUnlimitedResponse Login(byte[] user, byte[] pass, long devId, string appVersion, int wordsToReport, long clientSeqNumber, string osVersion = null);
        LoginUnlimitedResponse Login(LoginRequest request);
        /// <summary>
        /// Checks login from a request that carries no device.
        /// </summary>
        LoginUnlimitedResponse CheckLogin(LoginWithoutDeviceRequest request);
        void Logout();

        /// <param name="confirmedItems">Items confirmed by client with it's modified date</param>
        /// <param name="removedBookIds">Items to remove on client</param>
        void LogoutConfirmed(List<PublicationId> confirmedItems, long[] removedBookIds);
        ActivationUnlimitedResponse Register(RegistrationRequestExt req);
        bool ReportBug(BugReportRequest req);
        bool ReportBug(BugType bugType, byte[] data);
        /// <summary>
        /// reqVer is the version wanted and currVer the version held by the client.
        /// </summary>
        DataStreamInfo UpdateDocument(long docId, long reqVer, long currVer);

        /// <summary>
        /// Główna metoda do pobierania fragmentu dokumentu.
        /// </summary>
        DataStreamInfo GetDocumentPart(DocPartsRequest req);

        void Disconnect();
        string Server { get; }
        int Port { get; }
        bool IsConnected { get; }
        bool IsAuthenticated { get; }
        /// <summary>
        /// Takes the raw device id and the new device code to recover a device.
        /// </summary>
        RecoverDeviceCodeResponse RecoverDeviceId(byte[] bytes, byte[] bytes1, byte[] rawDeviceId, byte[] newDeviceCode);
        AudioMappingResponse GetDefaultAudioMapping(long ebookId, long ebookVersion);
        AudioMappingResponse GetAudioMapping(long audioBookId, long ebookId, long ebookVersion);
        /// <summary>
        /// fileIndex picks one file of the audiobook.
        /// </summary>
        AudioFileResponse GetAudioFile(long audioBookId, int fileIndex);
        /// <summary>
        /// Sends the ids moved to the trash and the ids restored from it in one call.
        /// </summary>
        TrashSyncResponse SynchronizeTrash(long[] trashedItemIds, long[] restoredItemIds);
        BlockDeviceResponse BlockDevice(long deviceId);
        /// <summary>
        /// Unblocking needs the user id as well as the device id; blocking needs only the device
        /// id.
        /// </summary>
        UnblockDeviceResponse UnblockDevice(long deviceId, long userId);
        void KeepAlive();

        /// <param name="userName">user's login</param>
        /// <param name="password">user's password</param>
        /// <param name="manufacturer">device manufacturer</param>
        /// <param name="model">device model</param>
        /// <returns>like DeviceCodeResponse, first argument is device code, later are services</returns>
        string[] RetrieveDeviceCode(string userName, string password, string manufacturer, string model);

        /// <summary>
        /// Replaces the device code with the one described in the request.
        /// </summary>
        void ChangeDeviceCode(ChangeDeviceCodeRequest request);

        /// <summary>
        /// Retrieves call referral url from core
        /// </summary>
        /// <param name="deviceId">ID of device</param>
        /// <returns>Url address</returns>
        string GetReferralUrl(long deviceId);

        /// <summary>
        /// Gets info about number of items of all trashbin states 
        /// (all, readyToDelete, warningSent)
        /// </summary>
        BooksToDeleteResponse GetBooksToDeleteInfo();
    }
}
