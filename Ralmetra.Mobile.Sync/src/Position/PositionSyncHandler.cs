/*
 * Keeps a publication's reading position in step with a backend by reading remote last-access
 * positions for one item and pushing local sync items followed by an import. Both public
 * operations lock the same object and run through the connection factory's logged-in session, so a
 * retrieve and a send never overlap. The send path resets a manual-reset event once it holds the
 * lock and sets it again in finally, so threads in WaitForSendToEnd block until that send
 * finishes. Before each export, the server's sync list is checked against the item, and an
 * accepted export updates the local realm record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ralmetra.Core.Comm.Data.Enums;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Common.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Sync.Publications.Meta;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Linq;
using Unit = System.Reactive.Unit;

namespace Ralmetra.Mobile.Sync.Position;

public class PositionSyncHandler : IPositionSyncHandler
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly IRealmFactory _realmFactory;
    private readonly object       _sync = new();
    /// <summary>
    /// Starts signaled, so WaitForSendToEnd returns at once when no send has begun.
    /// </summary>
    private readonly ManualResetEvent _wait = new(true);

    public PositionSyncHandler(IContainer container)
    {
        if (container == null) throw new ArgumentNullException(nameof(container));
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _realmFactory      = container.Resolve<IRealmFactory>();
    }

    /// <summary>
    /// Returns the positions found, or an empty sequence when any exception is thrown; the
    /// exception is only written to the debug log.
    /// </summary>
    public IEnumerable<long> RetrieveCurrentRemotePosition(PositionImportSyncItem importSyncItem, CancellationTokenSource tokenSrc)
    {
        try
        {
            this.DebugInfo("RetrieveCurrentRemotePosition before login");
            // Locking the shared object keeps this call from running during SendMetaAndPosition.
            lock (_sync)
                return _connectionFactory.AsLoggedUser(conn => GetPositionFromBackend(conn, tokenSrc, importSyncItem), false);
        }
        catch (Exception ex)
        {
            this.DebugInfo($"RetrieveCurrentRemotePosition exception: {ex.Message}{Environment.NewLine}{ex.StackTrace}");
        }

        return Enumerable.Empty<long>();
    }

    public void SendMetaAndPosition(MetaExportSyncItem exportSyncItem)
    {
        try
        {
            lock (_sync)
            {
                // The event stays unset for the whole send, including login and the final import.
                _wait.Reset();
                _connectionFactory.AsLoggedUser(conn =>
                {
                    var items         = exportSyncItem.ProvideSyncItems().ToList();
                    var hasError      = false;
                    var wasExportSent = false;
                    // Items go out in order and the loop stops at the first failure, so items
                    // after a failed one are never attempted.
                    foreach (var syncItem in items)
                    {
                        hasError = ExportSyncItem(syncItem, conn).Match(_ =>
                            {
                                this.DebugInfo($"Success sending item {syncItem}");
                                wasExportSent = true;
                                return false;
                            },
                            e =>
                            {
                                this.LogError($"Error when sending item {syncItem} {e}");
                                return true;
                            });
                        if (hasError)
                            break;
                    }

                    // Three items where the first succeeds and the second fails give hasError true
                    // and wasExportSent true, so the import still runs; if the first item fails,
                    // both flags block it. An item the server has nothing to export for also
                    // counts as sent.
                    if (items.Any() && (!hasError || wasExportSent))
                        conn.LoggedImport(new ImportRequest());
                }, true);
            }
        }
        catch (Exception ex)
        {
            // Login, export or import exceptions are logged and swallowed, and the finally block
            // still releases waiters.
            this.LogError("Error when while logging to server", ex);
        }
        finally
        {
            _wait.Set();
        }
    }

    public void WaitForSendToEnd()
    {
        _wait.WaitOne();
    }

    /// <summary>
    /// Sends a single sync id to the server's sync list. The result is Some when there is nothing
    /// to export or after an export succeeds. It is None with ServerMismatch when the server asks
    /// for a different item or for more than one. The last two arguments are what
    /// HandleProtocolError uses to build protocol and general errors.
    /// </summary>
    private Optional.Option<Unit, PositionExportError> ExportSyncItem(ExportSyncItem syncItem, Core.Comm.Client.ICoreConnection conn)
    {
        return RequestHandler.HandleProtocolError(
            () =>
            {
                var syncItemId = syncItem.SyncData.SynchronizationId;
                this.DebugInfo($"started sync of item={syncItem.SyncType} ts={syncItemId.TimeStamp}");
                var resp = conn.GetSyncList(new[] {syncItemId}, syncItem.SyncType, true);
                if (resp.ExportItemCount == 0)
                {
                    this.DebugInfo($"nothing to export for item = {syncItem.SyncData}");
                    return Optional.Option.Some<Unit, PositionExportError>(Unit.Default);
                }

                // The identity check comes before the count check, so a response of two items
                // whose first matches is reported as expecting only one item.
                if (!resp.ExportItems[0].Equals(syncItemId))
                    return Optional.Option.None<Unit, PositionExportError>(PositionExportError.ServerMismatch($"server demands export of item other than {syncItem.SyncData}"));
                if (resp.ExportItemCount > 1)
                    return Optional.Option.None<Unit, PositionExportError>(PositionExportError.ServerMismatch("expected only 1 item to export"));
                var expResp = conn.Export(new List<AbstractSyncItem> {syncItem.SyncData});
                UpdateLocalData(syncItem, expResp);
                return Optional.Option.Some<Unit, PositionExportError>(Unit.Default);
            }
            , PositionExportError.ProtocolError
            , PositionExportError.GeneralError
        );
    }

    /// <summary>
    /// BooksAccess marks the access count as synchronized whatever the response holds. BooksTimes
    /// copies totals from the first response entry, cast to BookSyncResp, and does nothing when the
    /// response is empty. Other sync types leave local data unchanged.
    /// </summary>
    private void UpdateLocalData(ExportSyncItem syncItem, AbstractBookSyncItem[] expResp)
    {
        switch (syncItem.SyncType)
        {
            case CustomSyncType.BooksAccess:
                _realmFactory.Write(syncItem.LocalId, (IPublication p) => p.AccessCountSynchronized());
                break;
            case CustomSyncType.BooksTimes:
                if (expResp.Length == 0)
                    return;
                var sync = (BookSyncResp) expResp[0];
                _realmFactory.Write(syncItem.LocalId, (IPublication p) => p.UpdateTotals(sync.TotalAccessCount, sync.TotalSecondsSpent));
                break;
        }
    }

    /// <summary>
    /// Cancellation is checked before the sync list, before the import and before reading results,
    /// and each check returns the empty list. A call already sent to the server is not interrupted.
    /// </summary>
    private IEnumerable<long> GetPositionFromBackend(Core.Comm.Client.ICoreConnection conn, CancellationTokenSource tokenSrc, PositionImportSyncItem importSyncItem)
    {
        var result = new List<long>();
        if (tokenSrc.IsCancellationRequested)
        {
            this.DebugInfo("RetrieveCurrentRemotePosition cancellation requested");
            return result;
        }

        this.DebugInfo("RetrieveCurrentRemotePosition before getSyncList");
        var bookSync = new SimpleBookSync(importSyncItem.RemoteId, importSyncItem.Version, CustomSyncType.BooksAccess) {ModificationTimestamp = 0L};
        var syncList = conn.GetSyncList(new[] {bookSync.SynchronizationId}, CustomSyncType.BooksAccess, true)
            .SomeNotNull();
        var importRequest = new ImportRequest();
        // Continues only when the response is non-null, reports a nonzero import count and has an
        // import array that is not empty.
        if (!syncList.Where(x => x.ImportItemCount != 0 && x.ImportItems?.Length != 0).HasValue)
        {
            this.DebugInfo("RetrieveCurrentRemotePosition no item(s) to import");
            return result;
        }

        if (tokenSrc.IsCancellationRequested)
        {
            this.DebugInfo("RetrieveCurrentRemotePosition cancellation requested");
            return result;
        }

        // The import request names the same remote id and version under BooksAccess.
        var syncId = new BookSyncId {Id = importSyncItem.RemoteId, Version = importSyncItem.Version};
        importRequest.add(syncId, CustomSyncType.BooksAccess);
        this.DebugInfo("RetrieveCurrentRemotePosition before import");
        var importResponse = conn.LoggedImport(importRequest)
            .SomeNotNull();
        if (tokenSrc.IsCancellationRequested)
        {
            this.DebugInfo("RetrieveCurrentRemotePosition cancellation requested");
            return result;
        }

        importResponse
            .Where(x => x.Length != 0)
            .MatchSome(imported =>
            {
                this.DebugInfo($"RetrieveCurrentRemotePosition imported.Length={imported.Length}");
                // Only BooksAccess entries that are SimpleBookSync and have a non-null Value add a
                // position. A response holding two such books yields two positions, kept in the
                // order they arrived.
                var importedBooksAccess = imported.Where(x => x.Type == CustomSyncType.BooksAccess);
                foreach (var book in importedBooksAccess.OfType<SimpleBookSync>())
                {
                    var lastAccessPosition = book.Value;
                    this.DebugInfo($"RetrieveCurrentRemotePosition received lastAccessPosition={lastAccessPosition}");
                    if (lastAccessPosition is not null)
                        result.Add(lastAccessPosition.Value);
                }
            });
        return result;
    }
}
