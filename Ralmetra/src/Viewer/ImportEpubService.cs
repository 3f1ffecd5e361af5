using Optional;
using Optional.Collections;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Epub;
using Ralmetra.Epub.ProcessedContent;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Sync;
using Ralmetra.Publication;

namespace Ralmetra.Viewer;

/// <summary>
/// Makes an EPUB from outside the app a local publication: its record and content in the
/// database, the file copied into the publication's folder and the book's cover taken out of it.
/// On any failure the record and the folder are removed again. A file already stored (the same
/// MD5 hash, its copy still in its publication's folder) is not stored again: its publication is
/// the one imported.
/// </summary>
public class ImportEpubService : IImportEpubService
{
    private readonly IRealmFactory _realmFactory;
    private readonly IPublicationFileService _publicationFileService;
    private readonly IPublicationFactory _publicationFactory;
    private readonly IExtendedStorageManager _storageManager;
    private readonly ICoverService _coverService;

    public ImportEpubService(IRealmFactory realmFactory,
        IPublicationFileService publicationFileService,
        IPublicationFactory publicationFactory,
        IExtendedStorageManager storageManager,
        ICoverService coverService)
    {
        _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
        _publicationFileService = publicationFileService ?? throw new ArgumentNullException(nameof(publicationFileService));
        _publicationFactory = publicationFactory ?? throw new ArgumentNullException(nameof(publicationFactory));
        _storageManager = storageManager ?? throw new ArgumentNullException(nameof(storageManager));
        _coverService = coverService ?? throw new ArgumentNullException(nameof(coverService));
    }

    public async Task<Option<Guid>> Import(ImportEpubInfo epubInfo)
    {
        if (epubInfo == null)
        {
            throw new ArgumentNullException(nameof(epubInfo));
        }

        var stored = _realmFactory.UseRepository<IPublicationRepository, Option<Guid>>(repository =>
            repository.GetPublicationContentsByHash(epubInfo.FileMd5Hash)
                .Where(content => content.Publication != null
                                  && File.Exists(_publicationFileService.GetContentAbsolutePath(content.Publication, content)))
                .Select(content => content.Publication.LocalId)
                .FirstOrNone());
        if (stored.HasValue)
        {
            return stored;
        }

        var publication = _publicationFactory.CreatePublication(epubInfo);
        var content = _publicationFactory.CreatePublicationContent(epubInfo, publication);
        _realmFactory.UseRepository<IPublicationWriteRepository>(repository =>
        {
            repository.StorePublication(publication);
            repository.StorePublicationContent(content);
        });

        try
        {
            _publicationFileService.CreatePublicationDirectory(publication.FileName);
            var epubPath = _publicationFileService.GetContentAbsolutePath(publication, content);
            _storageManager.CopyFileWithStreams(epubInfo.LocalFilePath, epubPath);
            await ImportCover(publication, epubPath);

            return Option.Some(publication.LocalId);
        }
        catch (Exception e)
        {
            this.LogError($"{nameof(Import)} failed for {epubInfo.LocalFilePath}", e);
            _realmFactory.UseRepository<IPublicationWriteRepository>(repository =>
            {
                repository.DeletePublicationContent(publication);
                repository.DeletePublication(publication);
            });
            _publicationFileService.DeleteDirectory(publication);

            return Option.None<Guid>();
        }
    }

    private async Task ImportCover(Mobile.Db.Publications.Models.IPublication publication, string epubPath)
    {
        using var epubContainer = new ExtendedEpubContainer(new EpubFileBookData(epubPath, Option.None<EncryptionKey>()));
        var contentService = new EpubContentService(epubContainer, _storageManager, _publicationFileService,
            new ContentLoader(new ChapterProcessor(ViewerConsts.ChunkTextLengthLimit)));
        try
        {
            await contentService.ExtractCover(publication)
                .Match(cover => _coverService.Import(cover.tempFilePath, cover.filePath, publication.LocalId),
                    () => Task.CompletedTask);
        }
        finally
        {
            await contentService.Clear();
        }
    }
}
