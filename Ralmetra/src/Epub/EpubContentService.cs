/*
 * Serves content from one open EPUB container to the viewer. It provides raw chapter text, chunk
 * loads handed to the content loader, the cover copied out to a temp file, and resources looked up
 * by URL path. For resources, embedded app styles and scripts are tried before the archive. Every
 * public method holds the same one-slot semaphore while it touches the container, so calls run one
 * at a time. Clear empties the container option, and afterwards cover and EPUB resource lookups
 * yield None.
 */
namespace Ralmetra.Epub;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Core.Epub;
using Core.Epub.Reader.Container;
using Core.Utils.Client.Extensions;
using Extensions;
using Mobile.Common;
using Mobile.Db.Publications.Models;
using Optional;
using ProcessedContent;
using ProcessedChapter = ProcessedContent.ProcessedChapter;
using Mobile.Db.Publications;
using Mobile.Sync;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Viewer;

public sealed class EpubContentService : IEpubContentService
{
	/// <summary>
	/// One-slot lock shared by every public method. SemaphoreSlim is not reentrant, so code holding
	/// it must not call another public method here or it will wait forever.
	/// </summary>
	private readonly SemaphoreSlim _sync = new (1, 1);
	private readonly IExtendedStorageManager _storageManager;
	private readonly IPublicationFileService _publicationFileService;
	private readonly IContentLoader _contentLoader;
	/// <summary>
	/// Directory names tried as prefixes when a path is not found as given. They are computed once,
	/// in the constructor.
	/// </summary>
	private readonly IReadOnlyCollection<string> _fallbackContentDirectoryNames;
	/// <summary>
	/// Some from construction until Clear sets None. The lookups map over it, so they yield None
	/// after clearing.
	/// </summary>
	private Option<IExtendedEpubContainer> _epubContainer;
	
    public EpubContentService(IExtendedEpubContainer epubContainer, IExtendedStorageManager storageManager, IPublicationFileService publicationFileService, IContentLoader contentLoader)
    {
       if (epubContainer == null)
        {
            throw new ArgumentNullException(nameof(epubContainer));
        }
        _epubContainer = Option.Some(epubContainer);
		_fallbackContentDirectoryNames = ListFallbackContentDirectoryNames(epubContainer);
		_storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
		_publicationFileService = publicationFileService ?? throw new ArgumentNullException(nameof(publicationFileService));
		_contentLoader = contentLoader ?? throw new ArgumentNullException(nameof(contentLoader));
	}

	private static IReadOnlyCollection<string> ListFallbackContentDirectoryNames(IExtendedEpubContainer epubContainer)
	{
		// OPS and OEBPS are always present, and a non-blank OPSDir is added to them. OPSDir
		// "content" gives three names, while "OEBPS" leaves two because the set drops the
		// duplicate.
		var fallbackDirNames = new HashSet<string>{"OPS", "OEBPS"};
		epubContainer.OPSDir
			.SomeNotNull()
			.Filter(opsDir => !string.IsNullOrWhiteSpace(opsDir))
			.MatchSome(opsDir => fallbackDirNames.Add(opsDir));

		return fallbackDirNames;
	}

	public async Task<string> GetRawContent(IChapter chapter, CancellationToken token)
    {
        if (chapter == null)
            throw new ArgumentNullException(nameof(chapter));

        // A token cancelled before the lock is won makes this wait throw. Cancellation noticed
        // after the lock is taken instead returns an empty string.
        await _sync.WaitAsync(token);
        try
        {
            if (token.IsCancellationRequested)
                return string.Empty;

            return chapter.GetRawContent();
        }
        finally
        {
            _sync.Release();
        }
    }

	public Option<(string tempFilePath, string filePath)> ExtractCover(IPublication publication)
	{
		if (publication is null)
		{
			throw new ArgumentNullException(nameof(publication));
		}

		_sync.Wait();
		// None result shared by the no-cover branch and the catch, so a failure while finding or
		// copying the cover is logged and reported as no cover.
		var result = Option.None<(string tempFilePath, string filePath)>();
		try
		{
			// create cover retriever
			// open cover stream
			// read it on the file system
			// close stream

			var coverRetriever = _epubContainer
				.FlatMap(container => container.CreateCoverRetriever().SomeNotNull());

			var coverContentItem = coverRetriever
				.FlatMap(coverRetriever => coverRetriever.FindCover().SomeNotNull());
				
			return coverContentItem.Match(
				coverContentItem =>
				{
					this.LogDebug($"{nameof(ExtractCover)} found cover {nameof(coverContentItem.ArchivePath)}={coverContentItem.ArchivePath} "
						+ $"{nameof(coverContentItem.Size)}={coverContentItem.Size}");

					// Applies RetrieveCover one Option argument at a time. The result is Some only
					// when the container, publication and cover item are all Some.
					return
						Option.Some<Func<IExtendedEpubContainer, IPublication, ContentItem, (string, string)>>(RetrieveCover)
							.Apply(_epubContainer)
							.Apply(Option.Some(publication))
							.Apply(Option.Some(coverContentItem));
				},
				()=> 
				{
					this.LogDebug("ExtractCover no cover found");
					return result;
				});
		}
		catch (Exception e)
		{
			this.LogDebug($"{nameof(ExtractCover)} cover copy exception: {e}");
			return result;
		}
		finally
		{
			_sync.Release();
		}
	}

	/// <summary>
	/// Copies the cover bytes to a sibling temp file, e.g. a/cover.jpg gives a/cover.jpg.tmp, and
	/// returns both paths; nothing here moves the temp file. Both streams are closed before
	/// returning.
	/// </summary>
	private (string, string) RetrieveCover(IExtendedEpubContainer epubContainer, IPublication publication,
		ContentItem coverContentItem)
	{

		this.LogDebug($"{nameof(RetrieveCover)} found cover {nameof(coverContentItem.ArchivePath)}={coverContentItem.ArchivePath} "
			+ $"{nameof(coverContentItem.Size)}={coverContentItem.Size}");


		var coverFilePath = _publicationFileService.GetCoverAbsolutePath(publication);
		var tmpFilePath = coverFilePath + ".tmp";

		using (var coverInputStream = epubContainer.GetContentStream(coverContentItem.ArchivePath))
		using (var fileOut = _storageManager.OpenFileWrite(tmpFilePath))
		{
			coverInputStream.CopyTo(fileOut);

			this.LogDebug($"{nameof(RetrieveCover)} cover extracted to file {tmpFilePath}");
			return (tmpFilePath, coverFilePath);
		}
	}
    
    /// <summary>
    /// Holds the lock for the whole load so the loader never shares the container with another
    /// call. The loader still receives the option when it is None after Clear.
    /// </summary>
    public async Task<Option<ContentLoadResult>> LoadChunkContent(ChapterLoadParameters parameters,
            Option<ProcessedChapter> currentChapter)
    {
	    if (parameters is null)
	    {
		    throw new ArgumentNullException(nameof(parameters));
	    }

		try
		{
			await _sync.WaitAsync();
			return _contentLoader.LoadContent(parameters, currentChapter, _epubContainer);
		}
		finally
		{
			_sync.Release();
		}
    }

    public Option<(Stream content, string mimeType)> GetEpubResourceContent(string path)
    {
	    if (path is null)
	    {
		    throw new ArgumentNullException(nameof(path));
	    }

        this.LogDebug($"{nameof(GetEpubResourceContent)} started {nameof(path)}={path}");
        
        var stopWatch = Stopwatch.StartNew();
        try
        {
            var originalPath = path;
            // Reduces the URL to an archive-relative path: after any prefix is cut,
            // "/Text/ch1.xhtml?timestamp=42" becomes "Text/ch1.xhtml", since only a positive index
            // cuts the query.
            path = path.GetContentUrlPrefix()
                .Map(prefix => originalPath[prefix.Length..])
                .ValueOr(originalPath);

            var indexOfExternalResourcePath = path.IndexOf("?timestamp=");
            if (indexOfExternalResourcePath > 0)
            {
                path = path[..indexOfExternalResourcePath];
            }

            path = path.TrimStart('/');
			
			_sync.Wait();
			Option<Stream> optionStream = GetAppResourceAsStream(path);
			// Embedded app resources win. One that exists but is not .css or .js makes FlatMap
			// yield None, and Else then searches the EPUB.
			return 
				optionStream
					.FlatMap(stream => TryLoadResourceFromApp(path, stream))
					.Else(() => TryLoadResourceFromEpub(path));                                       
        }
        finally
        {
	        _sync.Release();
            this.LogDebug($"{nameof(GetEpubResourceContent)} finished {nameof(path)}={path} in {stopWatch.ElapsedMilliseconds} ms");
        }
    }

	private Option<Stream> GetAppResourceAsStream(string filename)
	{
		var assemblyManifestName = $"{Consts.ResourceNamespace}.{filename}";

		var assembly = GetType().GetTypeInfo().Assembly;

		if (assembly.GetManifestResourceNames().Contains(assemblyManifestName))
		{
			return assembly.GetManifestResourceStream(assemblyManifestName).SomeNotNull();
		}

		return Option.None<Stream>();
	}

	private static Option<(Stream content, string mimeType)> TryLoadResourceFromApp(string path, Stream stream)
	{
		if (path.EndsWith(".css", StringComparison.OrdinalIgnoreCase))
        {
            return Option.Some((stream, "text/css"));
        }

        if (path.EndsWith(".js", StringComparison.OrdinalIgnoreCase))
        {
            return Option.Some((stream, "text/javascript"));
        }

        return Option.None<(Stream, string)>();
	}

	private Option<(Stream content, string mimeType)> TryLoadResourceFromEpub(string filePath)
	{
		return _epubContainer.FlatMap(
			epubContainer =>
			{
				// The first candidate that resolves to a content item is used, and the rest are
				// skipped.
				foreach (var searchFilePath in ListContentSearchPaths(_fallbackContentDirectoryNames, filePath))
				{
					var contentInfo = epubContainer.GetContentItem(searchFilePath).SomeNotNull();
					if (contentInfo.HasValue)
					{
						return contentInfo.Map(info => GetContentItemStream(epubContainer, info));
					}
				}

				return Option.None<(Stream, string)>();
			});
	}

	private static IEnumerable<string> ListContentSearchPaths(
		IReadOnlyCollection<string> fallbackContentDirectoryNames,
		string filePath)
	{
		var searchPaths = new HashSet<string>
		{
			filePath,
			WebUtility.UrlDecode(filePath)
		};

		// ToList snapshots the combinations before adding them, since adding to a HashSet while
		// enumerating it throws. Take "a%20b.css" with OPS and OEBPS: the raw and decoded paths
		// each get joined under both names, giving six entries. When decoding changes nothing,
		// there are three.
		searchPaths
			.SelectMany(_ => fallbackContentDirectoryNames, (path, directoryName) => Path.Combine(directoryName, path))
			.ToList()
			.ForEach(fallbackPath => searchPaths.Add(fallbackPath));

		return searchPaths;
	}

	private (Stream, string) GetContentItemStream(IExtendedEpubContainer epubContainer, ContentItem contentItem)
	{
		using var sourceStream = epubContainer.GetContentStream(contentItem.ArchivePath);
		// Copies the whole item into memory and rewinds to 0. The returned stream stays readable
		// after the archive stream is disposed at the end of this method.
		var stream = new MemoryStream((int) contentItem.Size);
		sourceStream.CopyTo(stream);
		stream.Position = 0;
		var mimeType = contentItem.MediaType;
		
		this.LogDebug($"{nameof(GetContentItemStream)} stream has {stream.Length} byte(s); {nameof(mimeType)}={mimeType}");

		return (stream, mimeType);
	}

	public async Task Clear()
	{
		try
		{
			this.LogDebug($"{nameof(Clear)} waiting for resource load semaphore");
			await _sync.WaitAsync();

			// Clears the container before dropping it. A later Clear finds None and touches no
			// container.
			_epubContainer.MatchSome(container => container.Clear());
            _epubContainer = Option.None<IExtendedEpubContainer>();
        }
		finally
		{
			_sync.Release();
		}
	}
}
