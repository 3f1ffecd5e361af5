/*
 * Implements the client side of a request/response protocol. Each public method builds one request
 * packet, writes it over the connection inherited from Connection, reads one reply with
 * ReadResponse, and turns that reply into a typed result or an exception. Most calls follow the
 * same order: send, raise the matching Send event, read, run CheckErrors, check the reply against
 * the expected command with CheckResponseType, raise the Received event, then cast. Login stores
 * the server's session id in the shared sessionId field and sets IsAuthenticated, and Logout,
 * LogoutConfirmed and Deactivate clear both; most document, sync, audio and trash calls refuse to
 * send while sessionId is null. Two document methods fetch their packet over HTTP instead and
 * reuse the same validation helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

using Ralmetra.Core.Comm.Client.Events;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Drm;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Events;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Audio;
using Ralmetra.Core.Comm.Packets.Requests.Trash;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;

using AttachmentType = Ralmetra.Core.Comm.Packets.Requests.Attachement;

namespace Ralmetra.Core.Comm.Client {

/// <summary>
/// Apart from SendPacket, which every request goes through, the connection state it relies on
/// (writer, reader, sessionId, IsAuthenticated, ReadTimeout, Server) lives in the Connection base
/// class.
/// </summary>
public class CoreConnection : Connection, ICoreConnection{

	/// <summary>
	/// Events come in Send and Received pairs. Send events are raised after the packet has been
	/// written but before the reply is read. Received events are raised only after the reply has
	/// passed CheckErrors and the type check, so a failed reply never reaches them.
	/// </summary>
	public event RecvUpdaterUpdateResp		 OnUpdaterUpdateReceived; 	// UPDATER
	public event RecvUpdaterGetResp			 OnUpdaterUpdateGetReceived;

	/// <summary>
	/// Updater send events are raised only by the two obsolete updater methods below.
	/// </summary>
	public event SendUpdaterUpdateReq		 OnUpdaterUpdateSend;
	public event SendUpdaterGetRequestReq	 OnUpdaterGetSend;

	/// <summary>
	/// OnAuthReceived is raised by Login(LoginRequest) on both the unlimited and the older AUTH_OK
	/// branch.
	/// </summary>
	public event RecvAuthResp                OnAuthReceived;			// AUTHENTICATION/DEVICE
	public event RecvLogoutResp              OnLogoutReceived;
	/// <summary>
	/// OnActivateReceived and OnActivateSend are shared by both ActivateDevice overloads,
	/// ActivateDevice_old and RecoverDeviceId, so handlers cannot tell these calls apart by event
	/// alone.
	/// </summary>
	public event RecvActivateResp            OnActivateReceived;

	public event SendAuthReq                 OnAuthSend;
	public event SendLogoutReq               OnLogoutSend;
	public event SendActivateReq             OnActivateSend;

	/// <summary>
	/// Raised only by GetSyncList; it reuses the export response delegate type.
	/// </summary>
	public event RecvExportResp              OnCustomSyncListReceived;	// CUSTOM SYNC

	/// <summary>
	/// Raised by both Export and ExportUserFile.
	/// </summary>
	public event RecvExportResp              OnExportReceived;
	/// <summary>
	/// Raised by both Import and ImportUserFile.
	/// </summary>
	public event RecvImportResp              OnImportReceived;
	public event SendExportReq               OnExportSend;
	public event SendImportReq               OnImportSend;
	/// <summary>
	/// Raised by GetSyncList, even though its delegate type is the export request type.
	/// </summary>
	public event SendExportReq               OnCustomSyncSend;
	public event SendExportUserFileReq       OnUserFileExportSend;
	public event SendImportUserFileReq       OnUserFileImportSend;

	/// <summary>
	/// Document events are raised by the socket paths and, for received events, also by the HTTP
	/// paths through UpdateDocumentInner and GetDocumentInner.
	/// </summary>
	public event RecvListDocsResp            OnDocListReceived;	// DOCUMENT
	public event RecvUpdateDocResp           OnDocUpdateReceived;
	public event RecvDocResp                 OnDocReceived;
	public event SendListDocsReq             OnDocListSend;
	public event SendUpdateDocReq            OnDocUpdateSend;
	public event SendDocReq                  OnDocReqSend;

    /// <summary>
    /// Value in milliseconds (60 * 1000 = 60000). ListDocuments applies it only for the duration of
    /// its own call and then restores the previous ReadTimeout.
    /// </summary>
    protected int ListDocumentsReadTimeout = 60 * 1000; // 60 sec
    /// <summary>
    /// Also in milliseconds. Import swaps it in and restores the old ReadTimeout in a finally
    /// block.
    /// </summary>
    protected int ImportReadTimeout = 60 * 1000; // 60 sec

	/// <summary>
	/// Parameterless constructor, internal to this assembly; host and port are left to whatever the
	/// base constructor sets.
	/// </summary>
	internal CoreConnection() : base()
	{
	}

	public CoreConnection( string host, int port ) : base( host, port )
	{
	}

	/// <summary>
	/// All requests go through this override, so it connects lazily. If the connection is down,
	/// Connect is called first, so the first request of a session opens the socket.
	/// </summary>
	protected override void SendPacket(Packet p, BinaryWriter writer)
	{
		if (!IsConnected)
		{
			Connect();
		}

		// The writer passed in is replaced by this connection's own writer. Passing a different
		// writer therefore has no effect, and the packet goes out on the connection opened above.
		writer = this.writer;
		base.SendPacket(p, writer);
	}

	/// <summary>
	/// Marked obsolete with error set to true, so any call site fails to compile; the body is kept
	/// only for reference.
	/// </summary>
	[Obsolete("not supported any more", true)]
	public long CheckUpdaterUpdate( long coreVer, long updVer, long devId ) {
		UpdateRequest p = new UpdateRequest();

		p.CoreVersion = coreVer;
		p.UpdaterVersion = updVer;
		p.DeviceId = devId;

		SendPacket( p, writer );

		if( OnUpdaterUpdateSend != null ) {
			OnUpdaterUpdateSend( new RequestEventArgs( p, this ) );
		}

		// Errors are checked before the type, so a server error surfaces as an exception from
		// CheckErrors rather than as an unexpected-type failure.
		Packet s = ReadResponse( reader );
		CheckErrors( s, p );
		CheckResponseType( s, (short)Commands.UPD_AVAIL );

		if( OnUpdaterUpdateReceived != null ) {
			OnUpdaterUpdateReceived( new ResponseEventArgs( this, s ) );
		}

		return ( (UpdateAvailableResp) s ).NewVersion;
	}

	/// <summary>
	/// Also a compile-time error to call. It returns the updater payload as a stream descriptor
	/// built from the response fields.
	/// </summary>
	[Obsolete("not supported any more", true)]
	public AppDataStreamInfo GetUpdaterUpdate( long reqVersion, long currVersion, long devId ) {
		UpdateGetRequest p = new UpdateGetRequest();

		p.RequestedVersion = reqVersion;
		p.ClientVersion = currVersion;
		p.DeviceId = devId;

		SendPacket( p, writer );

		if( OnUpdaterGetSend != null ) {
			OnUpdaterGetSend( new RequestEventArgs( p, this ) );
		}

		Packet s = ReadResponse( reader );
		CheckErrors( s, p );
		CheckResponseType( s, (short)Commands.UPD );

		ResponseEventArgs ar = new ResponseEventArgs( this, s );

		if( OnUpdaterUpdateGetReceived != null ) {
			OnUpdaterUpdateGetReceived( ar );
		}

		UpdaterUpdateResp ur = (UpdaterUpdateResp) s;
		return new AppDataStreamInfo( ur.CompressionMode, ur.DataStream, ur.StreamLength, ur.DownloadedUpdaterVersion );
	}

	/// <summary>
	/// Older activation that expects ACTIVATE_OK and returns ActivateResponse. The ActivateDevice
	/// overload with the same parameters expects UNLIMITED_ACTIVATION_OK instead.
	/// </summary>
	public virtual ActivateResponse ActivateDevice_old( byte[] user, byte[] pass, byte[] deviceCode )
	{
		ActivateRequest p = new ActivateRequest();
		p.User = user;
		p.Password = pass;
		p.DeviceCode = deviceCode;

		SendPacket( p, writer );
		p.DeviceCode.Initialize();

		if(OnActivateSend != null)
		{
			OnActivateSend( new RequestEventArgs(p, this) );
		}

		Packet s = ReadResponse( reader );
		var ar = new ResponseEventArgs(this, s);

		CheckErrors( s, p );
		CheckResponseType( s, (short)Commands.ACTIVATE_OK );

		if(OnActivateReceived != null)
		{
			OnActivateReceived( ar );
		}

		return ( ActivateResponse ) s;
	}

	/// <summary>
	/// Lowercase convenience overload that always asks for a TokenLevel.Pdf token.
	/// </summary>
	public virtual TokenResponse requestToken(string username, byte[] deviceCode, Domain externalServiceName)
	{
        return RequestToken(username, deviceCode, externalServiceName, TokenLevel.Pdf);
	}

    /// <summary>
    /// Raises no events. The reply is cast with 'as' after CheckResponseType has already confirmed
    /// EXT_AUTH_TOKEN_OK.
    /// </summary>
    public virtual TokenResponse RequestToken(string username, byte[] deviceCode, Domain externalServiceName, TokenLevel level)
    {
        AuthTokenRequest p = new AuthTokenRequest(deviceCode);
        p.ServiceName = externalServiceName;
        p.ServiceUsername = username;
        p.TokenLevel = level;
        SendPacket(p, writer);

        Packet response = ReadResponse(reader);
        CheckErrors(response, p);
        CheckResponseType(response, (short)Commands.EXT_AUTH_TOKEN_OK);

        return response as TokenResponse;
    }
    
	/// <summary>
	/// Token-based activation. serviceUsername defaults to null when the caller leaves it out. On
	/// success it returns the unlimited activation response, and any error reply throws
	/// ProtocolException through CheckErrors.
	/// </summary>
	public virtual ActivationUnlimitedResponse ActivateDevice( byte[] deviceCode, string token, Domain externalServiceName, string serviceUsername = null )
    {
        ActivateWithTokenRequest p = new ActivateWithTokenRequest(deviceCode, token);
        p.ServiceName = externalServiceName;
        p.ServiceUsername = serviceUsername;

        SendPacket(p, writer);
        // Runs after SendPacket, so the device code has already been serialized onto the wire by
        // this point.
        p.DeviceCode.Initialize();

        if (OnActivateSend != null)
        {
            OnActivateSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        // The event args are built before validation but handed to OnActivateReceived only once
        // both checks pass.
        var ar = new ResponseEventArgs(this, s);

        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.UNLIMITED_ACTIVATION_OK);

        if (OnActivateReceived != null)
        {
            OnActivateReceived(ar);
        }

        return (ActivationUnlimitedResponse)s;
    }

    /// <summary>
    /// Same wire request as ActivateDevice_old, but the reply must be UNLIMITED_ACTIVATION_OK and
    /// is cast to the unlimited response type.
    /// </summary>
    public virtual ActivationUnlimitedResponse ActivateDevice(byte[] user, byte[] pass, byte[] deviceCode)
    {
        ActivateRequest p = new ActivateRequest();
        p.User = user;
        p.Password = pass;
        p.DeviceCode = deviceCode;

        SendPacket(p, writer);
        p.DeviceCode.Initialize();

        if (OnActivateSend != null)
        {
            OnActivateSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);

        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.UNLIMITED_ACTIVATION_OK);       

        if (OnActivateReceived != null)
        {
            OnActivateReceived(ar);
        }

        return (ActivationUnlimitedResponse)s;
    }

    /// <summary>
    /// Raises no events. Because the request is a DeactivateRequest, a server error comes back from
    /// CheckErrors as SecurityException rather than ProtocolException.
    /// </summary>
    public virtual LoginUnlimitedResponse Deactivate(string username, string password, byte[] deviceCode, Domain externalServiceName)
    {
        var p = new DeactivateRequest(username, password, deviceCode, externalServiceName);
        SendPacket(p, writer);
        Packet s = ReadResponse(reader);

        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.UNLIMITED_LOGIN_OK);

        // Local auth state is cleared only after the reply is confirmed as UNLIMITED_LOGIN_OK. If
        // any check throws, the connection still counts as logged in.
        IsAuthenticated = false;
        sessionId = null;

        return s as LoginUnlimitedResponse;
    }

	/// <summary>
	/// A devId of -1 means no device is registered. It is rejected with LoginRequiredException
	/// before anything is sent, so the server is never contacted.
	/// </summary>
	public virtual LoginUnlimitedResponse Login( byte[] user, byte[] pass, long devId, string appVersion, int wordsToReport, long clientSeqNumber)
	{
		if( devId == -1 )
		{
			throw new LoginRequiredException();
		}

        // Leaves OsVersion unset; use the overload below to send it.
        var p = new LoginRequest
                    {
                        User = user,
                        Password = pass,
                        DeviceId = devId,
                        AppVersion = appVersion, 
                        NewWordsRead = wordsToReport, 
                        ClientSequenceNumber = clientSeqNumber
                    };

	    return Login(p);

    }

    /// <summary>
    /// Identical to the previous overload, except that it also fills OsVersion.
    /// </summary>
    public virtual LoginUnlimitedResponse Login(byte[] user, byte[] pass, long devId, string appVersion, int wordsToReport, long clientSeqNumber, string osVersion)
    {
        if (devId == -1)
        {
            throw new LoginRequiredException();
        }

        var p = new LoginRequest
        {
            User = user,
            Password = pass,
            DeviceId = devId,
            AppVersion = appVersion,
            OsVersion = osVersion,
            NewWordsRead = wordsToReport,
            ClientSequenceNumber = clientSeqNumber
        };

        return Login(p);
    }

    /// <summary>
    /// Checks credentials without a device, and without touching sessionId or IsAuthenticated. Null
    /// or blank User or Password throws ArgumentNullException before sending; whitespace counts as
    /// blank.
    /// </summary>
    public virtual LoginUnlimitedResponse CheckLogin(LoginWithoutDeviceRequest req)
    {
        if (req == null)
        {
            throw new ArgumentNullException("req");
        }

        if (string.IsNullOrWhiteSpace(req.Password))
        {
            throw new ArgumentNullException("Password");
        }

        if (string.IsNullOrWhiteSpace(req.User))
        {
            throw new ArgumentNullException("User");
        }

        SendPacket(req, writer);
        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);

        // Error replies are handled here instead of by CheckErrors: the error event is raised,
        // then SecurityException carries the numeric response type.
        if (s.IsError)
        {
            fireErrorRecvEvent(ar);
            throw new SecurityException((int) s.Type);
        }

        CheckResponseType(s, (short)Commands.UNLIMITED_LOGIN_OK);

        return (LoginUnlimitedResponse) s;
    }

    /// <summary>
    /// Every login overload ends here. The server's protocol mode decides which reply is expected
    /// and what is returned.
    /// </summary>
    public virtual LoginUnlimitedResponse Login(LoginRequest req)
    {
        var clock = new Stopwatch();
        clock.Start();

        SendPacket(req, writer);

        if (OnAuthSend != null)
        {
            OnAuthSend(new RequestEventArgs(req, this));
        }

        Packet s = ReadResponse(reader);
        clock.Stop();

        clock.Start();

        var ar = new ResponseEventArgs(this, s);

        // For a LoginRequest, CheckErrors throws SecurityException, so failed logins never set
        // IsAuthenticated.
        CheckErrors(s, req);

        // When unlimited responses are supported, only UNLIMITED_LOGIN_OK is accepted and its
        // session id is stored.
        if (ProtocolVersions.HandlesUnlimited)
        {
            CheckResponseType(s, (short)Commands.UNLIMITED_LOGIN_OK);

            if (OnAuthReceived != null)
            {
                OnAuthReceived(ar);
            }

			var resp = (LoginUnlimitedResponse) s;

			// Both fields are shared with every session-checked call below, which read sessionId
			// before sending.
			IsAuthenticated = true;
			sessionId = resp.SessionId;

            return resp;
        }

        // Older protocol path: AUTH_OK is expected instead. The session is still stored, but the
        // method returns null, so callers must handle a null result.
        CheckResponseType(s, (short)Commands.AUTH_OK);

        if (OnAuthReceived != null)
        {
            OnAuthReceived(ar);
        }

        var authResponse = (AuthResp) s;

        IsAuthenticated = true;
        sessionId = authResponse.SessionId;

        return null;
    }

    /// <summary>
    /// Throws SecurityException without sending if there is no active session. Both checks must
    /// pass: the authenticated flag set and a session id present.
    /// </summary>
    public virtual void Logout()
	{
		if(!IsAuthenticated || SessionId == null)
		{
			throw new SecurityException("Already logged out");
		}

		var p = new LogoutRequestNew();
		p.SessionId = sessionId;

        SendPacket(p, writer);

		if(OnLogoutSend != null)
		{
			OnLogoutSend(new RequestEventArgs(p, this));
		}

		Packet s = ReadResponse(reader);
		var ar = new ResponseEventArgs(this, s);
		CheckErrors( s, p );
		CheckResponseType( s, (short)Commands.LOGOUT_OK );

		if(OnLogoutReceived != null)
		{
			OnLogoutReceived( ar );
		}

		// State is reset only after a LOGOUT_OK reply. A failed logout leaves the session fields
		// untouched, so a retry sends the same id.
		IsAuthenticated = false;
		sessionId = null;
	}

    /// <summary>
    /// Variant of Logout that also reports removed book ids and confirmed publications in the same
    /// request. It raises only the Received event, not OnLogoutSend.
    /// </summary>
    public void LogoutConfirmed(List<PublicationId> confirmed, long[] removedBookIds)
    {
        if (!IsAuthenticated || SessionId == null)
        {
            throw new SecurityException("Already logged out");
        }

        var p = new LogoutRequestNew();
        p.SessionId = SessionId;
        p.RemovedBooks = removedBookIds;
        p.AddConfirmedItems(confirmed);

        SendPacket(p, writer);

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.LOGOUT_OK);

        if (OnLogoutReceived != null)
        {
            OnLogoutReceived(ar);
        }

        IsAuthenticated = false;
        sessionId = null;
    }

    /// <summary>
    /// Registration needs no session. It expects the same UNLIMITED_ACTIVATION_OK reply as
    /// activation and raises no events.
    /// </summary>
    public virtual ActivationUnlimitedResponse Register(RegistrationRequestExt req)
    {
        SendPacket(req, writer);

        Packet s = ReadResponse(reader);
        new ResponseEventArgs(this, s);

        CheckErrors(s, req);

        CheckResponseType(s, (short)Commands.UNLIMITED_ACTIVATION_OK);

        return (ActivationUnlimitedResponse)s;
    }

    /// <summary>
    /// The reply is checked by hand because two command types are valid here: the unlimited
    /// activation and the unlimited auth response. Anything else throws UnexpectedResponseException
    /// naming the received command.
    /// </summary>
    public AbstractUnlimitedResponse MergeAccounts(MergeAccountRequest req)
    {
        SendPacket(req, writer);

        Packet s = ReadResponse(reader);
        new ResponseEventArgs(this, s);

        CheckErrors(s, req);

        if (s.Type != CommandLookup.UnlimitedActivationResponse && s.Type != CommandLookup.UnlimitedAuthResponse)
        {
            throw new UnexpectedResponseException(
                "AbstractUnlimitedResponse was expected but got " + ((Commands)s.Type));
        }

        return (AbstractUnlimitedResponse)s;
    }
    
	/// <summary>
	/// The session check comes after the packet is built but before SendPacket, so a missing login
	/// throws without contacting the server.
	/// </summary>
	public virtual DataStreamInfo UpdateDocument( long docId, long reqVer, long currVer )
	{
		DocUpdateRequest p = new DocUpdateRequest();

		p.SessionId = sessionId;
		p.RequestedVersion = reqVer;
		p.DocumentId = docId;
		p.CurrentVersion = currVer;

		if(p.SessionId == null)
		{
			throw new SecurityException("Not logged in");
		}

		SendPacket(p, writer);

		if(OnDocUpdateSend != null)
		{
			OnDocUpdateSend(new RequestEventArgs(p, this));
		}

		Packet s = ReadResponse(reader);
        // Shares validation and event raising with the HTTP path through UpdateDocumentInner.
        return UpdateDocumentInner(s);
    }

    /// <summary>
    /// Fetches a document update over HTTP instead of the socket. The URL comes from
    /// CreateDownloadRequest, with prevVersion set as PreviousVersion, and a single packet is
    /// parsed from the response body. No session is required and no Send event is raised.
    /// </summary>
    public DataStreamInfo GetUpdateFromDrmServer(string url, long prevVersion, long dev, string platform)
    {
        var wr = WebRequest.Create(CreateDownloadRequest(url, dev, platform, prevVersion).getServerUrl());
        var resp = wr.GetResponse();
        var stream = resp.GetResponseStream();

        var rdr = new BinaryReader(stream);
        var p = ResponseFactory.ReadResponse(rdr);

        return UpdateDocumentInner(p);
    }

    /// <summary>
    /// Common tail for document updates. It passes null as the request to CheckErrors, so an error
    /// reply here always becomes ProtocolException, and the reply must be DOC_UPD_OK.
    /// </summary>
    private DataStreamInfo UpdateDocumentInner(Packet resp)
    {
        var ar = new ResponseEventArgs(this, resp);
        CheckErrors(resp, null);
        CheckResponseType(resp, (short)Commands.DOC_UPD_OK);

        if (OnDocUpdateReceived != null)
        {
            OnDocUpdateReceived(ar);
        }

        var dr = (DocUpdateResp)resp;
        return new DataStreamInfo(dr.CompressionMode, dr.DataStream, dr.StreamLength);
    }

    /// <summary>
    /// Returns the stream descriptor and also hands back the full DocResp through the out
    /// parameter, so callers can read fields beyond the stream.
    /// </summary>
    public virtual DataStreamInfo GetDocument(long docId, long reqVer, out DocResp dr)
    {
        var p = new DocRequest();

        p.SessionId = sessionId;
        p.RequestedVersion = reqVer;
        p.DocumentId = docId;

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);
        
        if (OnDocReqSend != null)
        {
            OnDocReqSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        return GetDocumentInner(s, out dr);
    }

    /// <summary>
    /// Fills in the caller's request with the current session id, overwriting any value already
    /// there. The DocResp is discarded and only the stream descriptor is returned.
    /// </summary>
    public DataStreamInfo GetDocumentPart(DocPartsRequest req)
    {
        if(sessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        req.SessionId = sessionId;

        SendPacket(req,writer);

        if (OnDocReqSend != null)
        {
            OnDocReqSend(new RequestEventArgs(req, this));
        }

        var s = ReadResponse(reader);

        DocResp resp = null;
        return GetDocumentInner(s, out resp);

    }

    /// <summary>
    /// Convenience overload that drops the DocResp.
    /// </summary>
    public DataStreamInfo GetDocument( long docId, long reqVer )
	{
		DocResp resp;
		return GetDocument( docId, reqVer, out resp );
	}

    /// <summary>
    /// HTTP counterpart of GetDocument. It passes null for the previous version, so
    /// CreateDownloadRequest leaves PreviousVersion unset.
    /// </summary>
    public DataStreamInfo GetDocumentFromDrmServer(string url, long dev, string platform)
    {
        var wr = WebRequest.Create(CreateDownloadRequest(url, dev, platform, null).getServerUrl());
        var resp = wr.GetResponse();
        var stream = resp.GetResponseStream();

        var rdr = new BinaryReader(stream);
        var p = ResponseFactory.ReadResponse(rdr);

        DocResp docResp;

        return GetDocumentInner(p, out docResp);
    }

    /// <summary>
    /// Requires DOC_REQ_OK. As with UpdateDocumentInner, the null request makes every server error
    /// a ProtocolException.
    /// </summary>
    private DataStreamInfo GetDocumentInner(Packet resp, out DocResp dr)
    {
        var ar = new ResponseEventArgs(this, resp);
        CheckErrors(resp, null);
        CheckResponseType(resp, (short)Commands.DOC_REQ_OK);

        if (OnDocReceived != null)
        {
            OnDocReceived(ar);
        }

        dr = (DocResp)resp;
        return new DataStreamInfo(dr.CompressionMode, dr.DataStream, dr.StreamLength);
    }

    /// <summary>
    /// prevVersion is nullable so that full downloads can leave PreviousVersion at its default and
    /// updates can set it. Serialization is always set to NetDataContractJson.
    /// </summary>
    private DownloadRequest CreateDownloadRequest(string url, long dev, string platform, long? prevVersion)
    {
        var dr = new DownloadRequest(url);
        dr.DeviceId = dev;
        dr.PlatformVersion = platform;
        if (prevVersion.HasValue)
        {
            dr.PreviousVersion = prevVersion.Value;
        }
        dr.SerializationType = SerializerType.NetDataContractJson;

        return dr;
    }

    /// <summary>
    /// A null filterData throws NullReferenceException at filterData.Count, inside the try, so the
    /// timeout is still restored.
    /// </summary>
    public virtual List<AbstractListItem> ListDocuments(List<AbstractQueryFilter> filterData)
    {
        // The previous timeout is saved before any work, so the finally block can put it back on
        // every path, including the SecurityException below.
        var timeout = ReadTimeout;
        ReadTimeout = ListDocumentsReadTimeout;

        try
        {
            // FilterCount is a byte, so the cast wraps above 255 filters. For example, 300 filters
            // give 300 - 256 = 44, while the data written below still holds all 300.
            var p = new DocListRequest
                        {
                            SessionId = sessionId,
                            FilterCount = (byte) filterData.Count
                        };

            if (p.SessionId == null)
            {
                throw new SecurityException("Not logged in");
            }

            var ms = new MemoryStream();
            int len = 0;

            // Filters are concatenated in list order. Each one writes exactly TotalLength bytes
            // from its serialized array.
            foreach (var filter in filterData)
            {
                byte[] bytes = filter.toByteArray();
                ms.Write(bytes, 0, filter.TotalLength);
                len += filter.TotalLength;
            }
            ms.Flush();

            p.FilterData = ms.ToArray();
            SendPacket(p, writer);

            if (OnDocListSend != null)
            {
                OnDocListSend(new RequestEventArgs(p, this));
            }

            var s = ReadResponse(reader);
            var ar = new ResponseEventArgs(this, s);
            CheckErrors(s, p);
            CheckResponseType(s, (short)Commands.LIST_DOCS_OK);

            if (OnDocListReceived != null)
            {
                OnDocListReceived(ar);
            }

            var dlr = (DocListResp)s;
            // DocumentCount sets the list capacity and loop count. Items are read one after
            // another from a single stream over RawData, so each Read must consume exactly one
            // item's bytes for the next to line up.
            var list = new List<AbstractListItem>((int)dlr.DocumentCount);
            var rd = new MemoryStream(dlr.RawData);

            for (int i = 0; i < dlr.DocumentCount; i++)
            {
                list.Add(AbstractListItem.Read(rd));
            }

            return list;
        }
        finally
        {
            ReadTimeout = timeout;
        }
    }

    /// <summary>
    /// Requires a session and expects PAGE_INDEX_OK. It raises no Send or Received events.
    /// </summary>
    public virtual DataStreamInfo GetPageIndex(long id, long ver)
    {
        var p = new PageIndexRequest();

        p.SessionId = sessionId;
        p.DocumentId = id;
        p.Version = ver;

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);

        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.PAGE_INDEX_OK);

        var ds = (PageIndexResp)s;
        return new DataStreamInfo(ds.CompressionMode, ds.DataStream, ds.StreamLength);
    }

    /// <summary>
    /// Uploads a user file of len bytes from input and returns the server-assigned ItemId.
    /// Completion is reported through OnExportReceived, the same event Export uses.
    /// </summary>
    public virtual int ExportUserFile(Stream input, uint len)
    {
        var p = new ExportUserFileReq
                    {
                        SessionId = sessionId,
                        DataStream = input,
                        StreamLength = len
                    };

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);

        if(OnUserFileExportSend != null)
        {
            OnUserFileExportSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.EXPORT_USER_FILE_OK);

        if(OnExportReceived != null)
        {
            OnExportReceived(ar);
        }

        return ((ExportUserFileResp)s).ItemId;
    }

    /// <summary>
    /// IsRecursive is always true for this call. Completion is reported through OnImportReceived.
    /// </summary>
    public virtual ImportUserFileResp ImportUserFile(long itemId, long appId, long appVer, DateTime lastModified)
    {
        var p = new ImportUserFileReq();
        p.SessionId = sessionId;

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        p.ItemId = itemId;
        p.ApplicationId = appId;
        p.ApplicationVersion = appVer;
        p.IsRecursive = true;
        p.LastModified = lastModified;

        SendPacket(p, writer);

        if (OnUserFileImportSend != null)
        {
            OnUserFileImportSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);

        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.IMPORT_USER_FILE_OK);

        if (OnImportReceived != null)
        {
            OnImportReceived(ar);
        }

        return (ImportUserFileResp)s;
    }

    /// <summary>
    /// Same save-and-restore pattern as ListDocuments, with ImportReadTimeout. The session id is
    /// written into the caller's request before it is checked.
    /// </summary>
    public virtual AbstractSyncItem[] Import(ImportRequest req)
    {
        var timeout = ReadTimeout;
        ReadTimeout = ImportReadTimeout;

        try
        {
            req.SessionId = sessionId;

            if (req.SessionId == null)
            {
                throw new SecurityException("Not logged in");
            }

            SendPacket(req, writer);

            if (OnImportSend != null)
            {
                OnImportSend(new RequestEventArgs(req, this));
            }

            Packet s = ReadResponse(reader);
            var ar = new ResponseEventArgs(this, s);

            CheckErrors(s, req);
            CheckResponseType(s, (short)Commands.IMPORT_REQ_OK);

            if (OnImportReceived != null)
            {
                OnImportReceived(ar);
            }

            return ((ImportResp)s).Items;
        }
        finally
        {
            ReadTimeout = timeout;
        }
    }

    /// <summary>
    /// Items are added to the packet before the session check, but nothing is sent when sessionId
    /// is null.
    /// </summary>
    public virtual AbstractBookSyncItem[] Export(List<AbstractSyncItem> data)
    {
        var p = new ExportRequest();
        p.SessionId = sessionId;
        p.addRange(data);

        if(p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);

        if(OnExportSend != null)
        {
            OnExportSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);

        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.EXPORT_REQ_OK);

        if(OnExportReceived != null)
        {
            OnExportReceived(ar);
        }
        return ((ExportResponse) s).Items;
    }

    /// <summary>
    /// Defaults isAutoSync to false.
    /// </summary>
    public virtual SyncCustomListResp GetSyncList(SyncItemId[] ids, CustomSyncType type)
    {
        return GetSyncList(ids, type, false);
    }

    /// <summary>
    /// The reply must be SYNC_LIST_REQ_OK. It is announced through OnCustomSyncListReceived and
    /// returned whole.
    /// </summary>
    public virtual SyncCustomListResp GetSyncList(SyncItemId[] ids, CustomSyncType type, bool isAutoSync)
    {
        var p = new SyncCustomListReq();
        p.ItemType = type;
        p.IsAutoSyncRequest = isAutoSync;
        p.addRange(ids);

        p.SessionId = sessionId;

        if(p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);

        if(OnCustomSyncSend != null)
        {
            OnCustomSyncSend(new RequestEventArgs(p, this));
        }

        Packet s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);

        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.SYNC_LIST_REQ_OK);

        if(OnCustomSyncListReceived != null)
        {
            OnCustomSyncListReceived(ar);
        }

        return (SyncCustomListResp) s;
    }

    /// <summary>
    /// Wraps data as a single attachment named actions.bin. A session id is attached only when
    /// logged in, so bug reports can be sent without a session.
    /// </summary>
    public bool ReportBug(BugType bugType, byte[] data)
    {

        var req = new BugReportRequest(bugType, new[] { new AttachmentType("actions.bin", data) });
        if (sessionId != null)
        {
            req.SessionId = SessionId;
        }

        return ReportBug(req);
    }

    /// <summary>
    /// Returns the OK flag from the reply once the type has been confirmed as CRASH_REPORT_OK.
    /// </summary>
    public bool ReportBug(BugReportRequest req)
    {
        SendPacket(req, writer);

        var resp = ReadResponse(reader);

        CheckErrors(resp, req);
        CheckResponseType(resp, (short)Commands.CRASH_REPORT_OK);

        return (resp as BugReportResp).OK;

    }
    
    /// <summary>
    /// Shared tail of both mapping calls. The null request makes any error a ProtocolException, and
    /// the reply must be AUDIO_MAPPING_OK.
    /// </summary>
    private AudioMappingResponse ReadMappingResponse(Packet resp)
    {
        var ar = new ResponseEventArgs(this, resp);
        CheckErrors(resp, null);
        CheckResponseType(resp, (short)Commands.AUDIO_MAPPING_OK);
        return (AudioMappingResponse)resp;
    }

    /// <summary>
    /// Both arguments must be positive, so 0 and negative values throw ArgumentOutOfRangeException
    /// before the session check.
    /// </summary>
    public virtual AudioMappingResponse GetDefaultAudioMapping(long ebookId, long ebookVersion)
    {
        if (ebookId <= 0)
        {
            throw new ArgumentOutOfRangeException("ebookId", ebookId, "must be positive");
        }

        if (ebookVersion <= 0)
        {
            throw new ArgumentOutOfRangeException("ebookVersion", ebookVersion, "must be positive");
        }

        var p = new AudioMappingRequest {SessionId = sessionId, EbookId = ebookId};

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        return ReadMappingResponse(s);
    }

    /// <summary>
    /// All three ids must be positive. They are checked in the order ebookId, audioBookId,
    /// ebookVersion, so the first bad one is the one reported.
    /// </summary>
    public virtual AudioMappingResponse GetAudioMapping(long audioBookId, long ebookId, long ebookVersion)
    {
        if (ebookId <= 0)
        {
            throw new ArgumentOutOfRangeException("ebookId", ebookId, "must be positive");
        }

        if (audioBookId <= 0)
        {
            throw new ArgumentOutOfRangeException("audioBookId", audioBookId, "must be positive");
        }

        if (ebookVersion <= 0)
        {
            throw new ArgumentOutOfRangeException("ebookVersion", ebookVersion, "must be positive");
        }

        var p = new AudioMappingRequest { SessionId = sessionId, AudiobookId = audioBookId, EbookId = ebookId, EbookVersion = ebookVersion};

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        return ReadMappingResponse(s);
    }

    /// <summary>
    /// fileIndex is zero-based, so 0 is valid and only negative values are rejected; audioBookId
    /// must be at least 1.
    /// </summary>
    public virtual AudioFileResponse GetAudioFile(long audioBookId, int fileIndex)
    {
        if (fileIndex < 0)
        {
            throw new ArgumentOutOfRangeException("fileIndex", fileIndex, "must not be negative");
        }

        if (audioBookId <= 0)
        {
            throw new ArgumentOutOfRangeException("audioBookId", audioBookId, "must be positive");
        }

        var p = new AudioFileRequest
                    {
                        SessionId = sessionId,
                        AudiobookId = audioBookId,
                        FileIndex = fileIndex
                    };

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.AUDIO_FILE_OK);

        return (AudioFileResponse) s;
    }

    /// <summary>
    /// Sends both id lists in a single request and returns the TRASH_SYNC_OK reply for the caller
    /// to inspect.
    /// </summary>
    public virtual TrashSyncResponse SynchronizeTrash(long[] trashedItemIds, long[] restoredItemIds)
    {
        var p = new TrashSyncRequest
        {
            SessionId = sessionId,
            RestoredItemIds = restoredItemIds,
            TrashedItemIds = trashedItemIds
        };

        if (p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.TRASH_SYNC_OK);

        return (TrashSyncResponse) s;
    }

    /// <summary>
    /// Raises the activation events, since it uses the same OnActivateSend and OnActivateReceived
    /// pair as ActivateDevice.
    /// </summary>
    public RecoverDeviceCodeResponse RecoverDeviceId(byte[] user, byte[] pass, byte[] rawDeviceId, byte[] newDeviceCode)
    {
        var req = new RecoverDeviceCodeRequest { User = user, Password = pass, DeviceCode = newDeviceCode, EncryptedDeviceId = rawDeviceId};
        SendPacket(req, writer);
        req.DeviceCode.Initialize();

        if (OnActivateSend != null)
        {
            OnActivateSend(new RequestEventArgs(req, this));
        }

        Packet response = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, response);

        CheckErrors(response, req);
        CheckResponseType(response, (short)Commands.RECOVER_DEVICE_CODE_OK);

        if (OnActivateReceived != null)
        {
            OnActivateReceived(ar);
        }

        return (RecoverDeviceCodeResponse)response;
    }
    
    /// <summary>
    /// Central error gate used after almost every read. Error replies raise the error event and are
    /// cast to ErrorResponse to get the RequestId. Deactivate, Login and LogoutRequestNew requests
    /// turn into SecurityException; every other request, including null, becomes ProtocolException.
    /// Both exceptions carry the server address.
    /// </summary>
    private void CheckErrors(Packet resp, Packet req)
    {
        if(resp.IsError)
        {
            var ar = new ResponseEventArgs(this, resp);
            fireErrorRecvEvent(ar);
            var reqId = ((ErrorResponse) resp).RequestId;
            if (req is DeactivateRequest || req is LoginRequest || req is LogoutRequestNew)
            {
                throw new SecurityException(resp, req) { RequestId = reqId, Url = Server };
            }

            throw new ProtocolException(resp, req) {RequestId = reqId, Url = Server};
        }
    }

    /// <summary>
    /// Needs no session. A deviceId of 0 passes the check; only negative ids throw.
    /// </summary>
    public virtual BlockDeviceResponse BlockDevice(long deviceId)
    {
        if (deviceId < 0)
        {
            throw new ArgumentOutOfRangeException("deviceId", deviceId, "must not be negative");
        }

        var p = new BlockDeviceRequest
                    {
                        DeviceId = deviceId
                    };


        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.BLOCK_DEVICE);

        return (BlockDeviceResponse)s;
    }

    /// <summary>
    /// Both ids must be zero or more. The admin user id is sent alongside the device id, and no
    /// session is attached.
    /// </summary>
    public virtual UnblockDeviceResponse UnblockDevice(long deviceId, long userId)
    {
        if (deviceId < 0)
        {
            throw new ArgumentOutOfRangeException("deviceId", deviceId, "must not be negative");
        }

        if (userId < 0)
        {
            throw new ArgumentOutOfRangeException("userId", userId, "must not be negative");
        }
         
        var p = new UnblockDeviceRequest
                    {
                        DeviceId = deviceId,
                        AdminUserId = userId
                    };


        SendPacket(p, writer);
        
        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.UNBLOCK_DEVICE);

        return (UnblockDeviceResponse)s;
    }

    /// <summary>
    /// Only confirms that the server answers KEEP_ALIVE_OK for the current session. Nothing is
    /// returned, and it throws if not logged in.
    /// </summary>
    public virtual void KeepAlive()
    {
        var p = new KeepAliveRequest();
        p.SessionId = sessionId;

        if(p.SessionId == null)
        {
            throw new SecurityException("Not logged in");
        }

        SendPacket(p, writer);

        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, p);
        CheckResponseType(s, (short)Commands.KEEP_ALIVE_OK);
    }

    /// <summary>
    /// All four strings must be non-blank, and each failure throws ArgumentNullException named
    /// after that argument. The result is the list of matching serials from the reply.
    /// </summary>
    public virtual string[] RetrieveDeviceCode(string userName, string password, string manufacturer, string model)
    {
        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new ArgumentNullException("userName");
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            throw new ArgumentNullException("password");
        }
        if (string.IsNullOrWhiteSpace(manufacturer))
        {
            throw new ArgumentNullException("manufacturer");
        }
        if (string.IsNullOrWhiteSpace(model))
        {
            throw new ArgumentNullException("model");
        }

        var req = new RetrieveDeviceCodeRequest()
                      {
                          UserName=userName,
                          Password=password,
                          Model=model,
                          Manufacturer=manufacturer
                      };
        
        SendPacket(req, writer);

        Packet resp = ReadResponse(reader);
        CheckErrors(resp, req);
        CheckResponseType(resp, (short)Commands.RETRIEVE_DEVICE_CODE_OK);

        return ((RetrieveDeviceCodeResponse) resp).MatchedSerials;
    }

    /// <summary>
    /// Validation failures throw ArgumentException with "request" as the parameter name and a
    /// message saying which field is missing. Success is signalled only by the absence of an
    /// exception.
    /// </summary>
    public virtual void ChangeDeviceCode(ChangeDeviceCodeRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException("request");
        }

        if (string.IsNullOrWhiteSpace(request.UserName))
        {
            throw new ArgumentException("user name not set", "request");
        }

        if (string.IsNullOrWhiteSpace(request.Password))
        {
            throw new ArgumentException("password not set", "request");
        }

        if (string.IsNullOrWhiteSpace(request.OldDeviceCode))
        {
            throw new ArgumentException("old device code not set", "request");
        }

        if (string.IsNullOrWhiteSpace(request.NewDeviceCode))
        {
            throw new ArgumentException("new device code not set", "request");
        }

        SendPacket(request, writer);

        Packet resp = ReadResponse(reader);
        CheckErrors(resp, request);
        CheckResponseType(resp, (short)Commands.CHANGE_DEVICE_CODE_OK);
        
    }

    /// <summary>
    /// deviceId must be at least 1. No session is needed, and the URL is taken straight from the
    /// reply.
    /// </summary>
    public virtual string GetReferralUrl(long deviceId)
    {
        if(deviceId <= 0)
        {
            throw new ArgumentOutOfRangeException("deviceId", deviceId, "must be positive");
        }

        var req = new GetReferralUrlRequest { DeviceId = deviceId };

        SendPacket(req, writer);

        Packet resp = ReadResponse(reader);
        CheckErrors(resp, req);
        CheckResponseType(resp, (short)Commands.RETRIEVE_REFERRAL_URL_OK);

        return ((GetReferralUrlResponse) resp).Url;
    }

    /// <summary>
    /// The current sessionId is sent as it is, with no local null check, so a missing login is only
    /// reported by the server's error reply.
    /// </summary>
    public virtual BooksToDeleteResponse GetBooksToDeleteInfo()
    {
        var req = new BooksToDeleteRequest() { SessionId = sessionId };

        SendPacket(req, writer);

        var s = ReadResponse(reader);
        var ar = new ResponseEventArgs(this, s);
        CheckErrors(s, req);
        CheckResponseType(s, (short)Commands.GET_BOOKS_TO_DELETE_OK);

        return (BooksToDeleteResponse)s;
    }

	/// <summary>
	/// Explicit interface member that forwards to the base class IsAuthenticated flag maintained by
	/// Login, Logout, LogoutConfirmed and Deactivate.
	/// </summary>
	bool ICoreConnection.IsAuthenticated => IsAuthenticated;
}
}
