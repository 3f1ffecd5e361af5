/*
 * Declares the delegate signatures for client connection events. Each request being sent has a
 * Send…Req delegate that receives RequestEventArgs, and each reply received has a Recv…Resp
 * delegate that receives ResponseEventArgs; most operations appear in both sets. A separate
 * ClientDisconnectingHandler receives the AbstractConnection that is going down. These are bare
 * signatures: what raises them, and in what order, is decided by whoever declares events of these
 * types.
 */
using Ralmetra.Core.Comm.Events;

namespace Ralmetra.Core.Comm.Client.Events
{
    /// <summary>
    /// Unlike every other delegate here, this one carries the connection itself rather than event
    /// arguments, so a handler can reach the connection that is disconnecting.
    /// </summary>
    public delegate void ClientDisconnectingHandler(AbstractConnection ic);
    /// <summary>
    /// The Recv…Resp delegates all share one shape and differ only in name. The name is the only
    /// thing that ties a handler to a particular reply kind.
    /// </summary>
    public delegate void RecvActivateResp(ResponseEventArgs args);
    public delegate void RecvAuthResp(ResponseEventArgs authReq);
    public delegate void RecvCoreUpdResp(ResponseEventArgs coreUpdReq);
    public delegate void RecvDocResp(ResponseEventArgs docReq);
    public delegate void RecvDownloadPlugResp(ResponseEventArgs downPlugReq);
    public delegate void RecvExportResp(ResponseEventArgs exportReq);
    public delegate void RecvExportUserFileResp(ResponseEventArgs exportReq);
    public delegate void RecvGetCoreUpdResp(ResponseEventArgs getCoreUpdReq);
    public delegate void RecvGetPluginResp(ResponseEventArgs getPlugReq);
    public delegate void RecvGetPluginUpdResp(ResponseEventArgs getPlugUpdReq);
    public delegate void RecvImportResp(ResponseEventArgs importReq);
    public delegate void RecvImportUserFileResp(ResponseEventArgs importReq);
    public delegate void RecvListDocsResp(ResponseEventArgs listDocReq);
    public delegate void RecvListPluginsResp(ResponseEventArgs listPlugReq);
    public delegate void RecvLogoutResp(ResponseEventArgs logoutReq);
    public delegate void RecvPluginUpdResp(ResponseEventArgs plugUpdReq);
    public delegate void RecvUpdateDocResp(ResponseEventArgs updDocReq);
    public delegate void RecvUpdaterGetResp(ResponseEventArgs req);
    public delegate void RecvUpdaterUpdateResp(ResponseEventArgs req);
    /// <summary>
    /// The Send…Req delegates mirror the Recv…Resp set one for one. Every handler gets the outgoing
    /// request's RequestEventArgs.
    /// </summary>
    public delegate void SendActivateReq(RequestEventArgs args);
    public delegate void SendAuthReq(RequestEventArgs args);
    public delegate void SendCoreUpdReq(RequestEventArgs args);
    public delegate void SendDocReq(RequestEventArgs args);
    public delegate void SendDownloadPlugReq(RequestEventArgs args);
    public delegate void SendExportReq(RequestEventArgs args);
    public delegate void SendExportUserFileReq(RequestEventArgs args);
    public delegate void SendGetCoreUpdReq(RequestEventArgs args);
    public delegate void SendGetPluginReq(RequestEventArgs args);
    public delegate void SendGetPluginUpdReq(RequestEventArgs args);
    public delegate void SendImportReq(RequestEventArgs args);
    public delegate void SendImportUserFileReq(RequestEventArgs args);
    public delegate void SendListDocsReq(RequestEventArgs args);
    public delegate void SendListPluginsReq(RequestEventArgs args);
    public delegate void SendLogoutReq(RequestEventArgs args);
    public delegate void SendPluginUpdReq(RequestEventArgs args);
    public delegate void SendUpdateDocReq(RequestEventArgs args);
    public delegate void SendUpdaterGetRequestReq(RequestEventArgs args);
    public delegate void SendUpdaterUpdateReq(RequestEventArgs args);
}
