/*
 * Wraps calls on an ICoreConnection for the sync layer. It sends a keep-alive only once an
 * interval has passed, and logs out with retries before disposing the connection. It reads
 * document metadata from part streams, runs a document-list query that must match at most one
 * item, and finds a content URL by file name. It also runs an import that reports unknown protocol
 * errors. Several methods time their work with a Stopwatch and log under one shared tag.
 */
using System.Diagnostics;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class CoreConnectionExtensions
{
    private static readonly string Tag = "CoreConnectionExtensions";

    /// <summary>
    /// Returns the last-communication time for the caller to keep and pass back next time. If at
    /// least interval has elapsed since lastCommTime, a keep-alive is sent and the current time is
    /// returned; otherwise lastCommTime comes back unchanged. Example: with a 30 s interval,
    /// contact 45 s ago sends a request, while contact 20 s ago sends nothing.
    /// </summary>
    public static DateTimeOffset KeepAlive(this ICoreConnection connection, DateTimeOffset lastCommTime, TimeSpan interval)
    {
        if (connection is null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        var stopWatch = Stopwatch.StartNew();
        try
        {
            var timeDiff = DateTimeOffset.Now - lastCommTime;
            Tag.LogDebug($"KeepAlive started {nameof(timeDiff)}={timeDiff}");

            if (timeDiff >= interval)
            {
                Tag.LogDebug($"KeepAlive sending request");
                connection.KeepAlive();
                Tag.LogDebug($"KeepAlive request sent");
                return DateTimeOffset.Now;
            }

            return lastCommTime;
        }
        finally
        {
            stopWatch.Stop();
            Tag.LogDebug($"KeepAlive finished in {stopWatch.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// Tries to log out while authenticated, then disposes the connection whether or not logout
    /// succeeded or was needed at all.
    /// </summary>
    public static void Logout(this ICoreConnection connection,
        IEnumerable<long> booksToRemove,
        IEnumerable<PublicationId> confirmedDownloads)
    {
        var stopWatch = Stopwatch.StartNew();
        Tag.LogDebug($"Disconnect started");

        try
        {
            if (connection.IsAuthenticated)
            {
                // Both sequences are materialised once, so every retry sees the same items and a
                // lazy source is not enumerated again per attempt.
                var confirmedDownloadsList = confirmedDownloads.ToList();
                var booksToRemoveList = booksToRemove.ToList();

                // The counter starts at 2 and is decremented before each attempt while it is still
                // at least 0. That gives at most three attempts: 2→1, 1→0, 0→-1.
                var tryCounter = 2;
                while (tryCounter >= 0)
                {
                    tryCounter--;

                    if (DoLogout(connection, booksToRemoveList, confirmedDownloadsList))
                    {
                        break;
                    }
                }
            }

            connection.Dispose();
        }
        finally
        {
            stopWatch.Stop();
            Tag.LogDebug($"Disconnect finished in {stopWatch.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// Makes one logout attempt and tells the caller whether it can stop retrying. It returns true
    /// when the connection is no longer authenticated or the logout call returned. It returns false
    /// when the call threw, logging the exception as a warning instead of rethrowing it.
    /// </summary>
    private static bool DoLogout(ICoreConnection connection,
        IEnumerable<long> booksToRemove,
        IEnumerable<PublicationId> confirmedDownloads)
    {
        if (connection.IsAuthenticated)
        {
            var confirmedDownloadsList = confirmedDownloads.ToList();
            var booksToRemoveList = booksToRemove.ToList();

            try
            {
                if (confirmedDownloadsList.IsEmpty() && booksToRemoveList.IsEmpty())
                {
                    connection.Logout();
                }
                else
                {
                    // The set drops duplicate publication ids, relying on PublicationId equality;
                    // book ids to remove are passed as they are.
                    var confirmedDownloadSet = new HashSet<PublicationId>();
                    foreach (var item in confirmedDownloadsList)
                    {
                        if (!confirmedDownloadSet.Contains(item))
                        {
                            confirmedDownloadSet.Add(item);
                        }
                    }

                    connection.LogoutConfirmed(confirmedDownloadSet.ToList(), booksToRemoveList.ToArray());
                }
            }
            catch (Exception ex)
            {
                Tag.LogWarning("Disconnect exception on logout", ex);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Fetches one document part and parses its data stream as DocMetadata; the cast throws
    /// InvalidCastException if another metadata type is read.
    /// </summary>
    public static DocMetadata ReadDocumentMeta(this ICoreConnection connection, DocPartsRequest partsReq)
    {
        if (partsReq is null)
        {
            throw new ArgumentNullException(nameof(partsReq));
        }

        var stopWatch = Stopwatch.StartNew();
        var docStreams = connection.GetDocumentPart(partsReq);
        stopWatch.Stop();
        DocMetadata meta;
        // Disposing the BinaryReader also closes the part's data stream.
        using (var reader = new BinaryReader(docStreams.DataStream))
        {
	        var metaReadStopWatch = Stopwatch.StartNew();
	        meta = (DocMetadata)MetadataReader.read(reader, 9);
	        metaReadStopWatch.Stop();
        }

        return meta;
    }

    /// <summary>
    /// Lists documents by the publication's remote id and version, plus a sample filter for samples
    /// and the format and include-option filters from ISyncContentFilterService. It returns None
    /// for no match and the item for one match, and it throws for more.
    /// </summary>
    public static Optional.Option<AbstractListItem> GetSingleItemDocumentList(this ICoreConnection connection, IPublication publication)
    {
        var filters =
            new List<Core.Comm.Data.Filters.AbstractQueryFilter>
            {
                new Core.Comm.Data.Filters.DocumentListFilter
                {
                    Type = 10,
                    Argument = publication.RemoteId
                },
                new Core.Comm.Data.Filters.DocumentListFilter
                {
                    Type = 11,
                    Argument = publication.Version
                }
            };

        if (publication.IsSample)
        {
	        filters.Add(new Core.Comm.Data.Filters.DocumentListFilter
		        { Type = 12, Argument = 0 });
        }

        var filterService = IoCContainer.Instance.Resolve<ISyncContentFilterService>();
        var platformInfo = IoCContainer.Instance.Resolve<Mobile.Common.IPlatformInfo>();
        filters.AddRange(filterService.AddSupportedFormatsFilters(platformInfo));

        var historyTimer = Stopwatch.StartNew();
        var list = connection.ListDocuments(filterService.IncludeOptionsFilter(filters).ToList());
        historyTimer.Stop();

        if (list.Count > 1)
        {
            throw new Exception($"Expected only one item but got {list.Count}");
        }

        return list.Count == 0 ? Optional.Option.None<AbstractListItem>() : list[0].Some();
    }

    /// <summary>
    /// Parses docStream as metadata and returns the first item whose file name equals
    /// content.FileName, using case-sensitive ordinal comparison. It returns None when no item
    /// matches.
    /// </summary>
    public static Optional.Option<UrlContentRef> RetrieveContentLink(this ICoreConnection connection, DataStreamInfo docStream,
        IPublicationContent content)
    {
        var stopWatch = Stopwatch.StartNew();
        Tag.LogDebug($"SaveContent content name = {content.FileName}");
        try
        {
            using (var reader = new BinaryReader(docStream.DataStream))
            {
	            var metaReadStopWatch = Stopwatch.StartNew();
                var meta = (DocMetadata)MetadataReader.read(reader, 9);
                metaReadStopWatch.Stop();
                Tag.LogDebug($"SaveContent MetadataReader read in {metaReadStopWatch.ElapsedMilliseconds} ms");
                // A count other than one is only logged; every item is still searched.
                if (meta.ItemCount != 1)
                {
                    Tag.LogWarning($"expected 1 items got {meta.ItemCount}");
                }

                foreach (var itemData in meta.Items)
                {
                    Tag.LogDebug($"got content: {content.FileName}");
                    // An item of another type ends the search with InvalidCastException instead of
                    // being skipped.
                    var urlMeta = (UrlContentRef)itemData;
                    if (content.FileName == urlMeta.FileMeta.Name)
                    {
                        return urlMeta.Some();
                    }
                }
            }

            return Optional.Option.None<UrlContentRef>();
        }
        finally
        {
            stopWatch.Stop();
            Tag.LogDebug($"SaveContent finished in {stopWatch.ElapsedMilliseconds} ms");
        }
    }

	/// <summary>
	/// Only a ProtocolException for which IsUnknownError holds is reported, together with the
	/// request text; everything else passes through untouched.
	/// </summary>
	public static Core.Comm.Data.ListItems.CustomSync.AbstractSyncItem[] LoggedImport(this ICoreConnection connection, ImportRequest request)
	{
		if (connection is null) throw new ArgumentNullException(nameof(connection));
		if (request is null) throw new ArgumentNullException(nameof(request));
		try
		{
			return connection.Import(request);
		} 
		catch (ProtocolException ex) when (ex.IsUnknownError())
		{
			Tag.LogReport(new ImportRequestException(ex),
				$"{nameof(LoggedImport)}: import failed - request: {request}");
			// A bare throw keeps the original exception and stack trace; the
			// ImportRequestException exists only for the report.
			throw;
		}
	}
}
