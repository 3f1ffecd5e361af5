/*
 * Downloads, unpacks and stores audiobook chapter lists and mapping files, and asks the catalogue
 * which voices exist and whether text-to-speech audio is ready. RetrieveAndStoreAudioToc first
 * reads chapters from a mapping file already on disk. If there is none and a separate ebook id is
 * given, it downloads the mapping through DownloadMappingFile and reads it again. Otherwise it
 * asks the catalogue for the chapter list, unless the publication is TTS. Chapters reach the
 * database through SaveMeta and StoreAudioChapters, while StoreMapping fetches a zip, extracts its
 * one entry to a temp file, hands it to the file service and deletes both temp files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Audio;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Optional;
using Optional.Collections;
using Optional.Linq;
using Optional.Unsafe;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Domain.Exceptions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Realms;

namespace Ralmetra.Mobile.Sync.Publications.Audio;

public class AudioWebClient : IAudioWebClient
{
    private readonly IRealmFactory _realmFactory;
    private readonly IConnectionFactory _connectionFactory;
    private readonly IPublicationFileService _fileService;

    public AudioWebClient(IContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        // The three services are resolved once here and shared by every later call.
        _realmFactory = container.Resolve<IRealmFactory>();
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _fileService = container.Resolve<IPublicationFileService>();
    }

    public IObservable<Unit> RetrieveAndStoreAudioToc(Guid audioId, Option<Guid> ebookId)
    {
        // This read runs when the method is called, not on subscription, so a book whose mapping
        // is already stored makes no network request at all.
        var toc = GetTocFromMapping(audioId)
            .ToList();

        if (toc.Any())
        {
            return SaveMeta(audioId, toc);
        }

        // Where drops the ebook id when it equals audioId, so a book that is its own ebook takes
        // the catalogue path, exactly as if None had been passed.
        return ebookId
            .Where(eId => eId != audioId)
            .Match(
                ebook => DownloadMappingFile(audioId)
                    .SelectMany(_ =>
                    {
                        // The file is read again after the download; if it still gives no
                        // chapters, the MissingMappingException is raised inside SelectMany and
                        // reaches subscribers as an error.
                        toc = GetTocFromMapping(audioId)
                            .ToList();

                        if (toc.IsEmpty())
                        {
                            throw new MissingMappingException();
                        }

                        return SaveMeta(audioId, toc);
                    }),
                () =>
                {
                    // ValueOrFailure throws when no publication with audioId exists.
                    var tts = _realmFactory.GetById<IPublication, bool>(audioId, p => p.IsTts).ValueOrFailure();

                    if (tts)
                    {
                        // TTS books finish at once without storing any chapters.
                        return Observable.Return(Unit.Default);
                    }

                    var remoteId = _realmFactory.GetById<IPublication, long>(audioId,  p => p.RemoteId).ValueOrFailure();

                    return _connectionFactory.WithCatalogueConnection(connection => connection.GetAudioToc(remoteId))
                        .ToObservable()
                        .SelectMany(d => SaveMeta(audioId, d.OrderBy(x => x.Mp3Index), true));
                });
    }

    /// <summary>
    /// No ebook id is passed, so only the stored-mapping or catalogue paths can run; any exception
    /// from them is returned as the None value instead of being thrown.
    /// </summary>
    public async Task<Option<Unit, Exception>> RetrieveAndStoreAudioToc(Guid audioId)
    {
        try
        {
            var result = await RetrieveAndStoreAudioToc(audioId, Option.None<Guid>());

            return Option.Some<Unit, Exception>(result);
        }
        catch (Exception ex)
        {
            return Option.None<Unit, Exception>(ex);
        }
    }

    private IObservable<Unit> SaveMeta(Guid audioId, IEnumerable<AudioTocItem> toc, bool useIndex = false)
    {
        return ObservableFactory.CreateUnit(() =>
        {
            StoreAudioChapters(audioId, toc, useIndex);
        });
    }

    private void StoreAudioChapters(Guid audioId, IEnumerable<AudioTocItem> audioList, bool useIndex)
    {
        _realmFactory.WhenExists<IPublication>(audioId, (publication, realm) =>
        {
            // The cast to IAudiobook throws InvalidCastException if the publication under audioId
            // is some other kind.
            _realmFactory.GetRealmRepository<IAudioChapterRepository>(realm)
                .StoreAudioItems((IAudiobook)publication, audioList, useIndex);
        });
    }

    private IEnumerable<AudioTocItem> GetTocFromMapping(Guid audioId)
    {
        var mapping = _realmFactory.GetById(audioId, (IPublication p) =>
        {
            var author = (IAudiobook)p;

            return _fileService.OpenAudioMapping(author);
        });

        // GetById flattens the nested option from the lookup and the file open, so a missing
        // publication and a missing mapping both give an empty sequence.
        return mapping
            .Bind(mapping =>
            {
                try
                {
                    // The chapters are copied into a list before the finally block disposes the
                    // mapping, so callers never enumerate a disposed object.
                    return mapping.Toc.ToList();
                }
                finally
                {
                    mapping.Dispose();
                }
            });
    }

    public IEnumerable<IAudioVoice> ListAllAvailableAudio(long remoteId)
    {
        var voices = _connectionFactory.WithCatalogueConnection(conn => conn.ListAvailableVoices(remoteId));

        this.LogDebug($"{nameof(ListAllAvailableAudio)} {nameof(remoteId)}={remoteId} {nameof(voices)}.Length={voices.Length}");

        // Only voices that are unlimited or have AudioId -1 are kept; the conversion in Select is
        // lazy and runs when the caller enumerates the result.
        return voices
            .Where(voice => voice.IsUnlimited || voice.AudioId == -1)
            .Select(voice => AudioVoiceFactory.FromAvailableAudioData(voice, remoteId));
    }

    public GenerateTtsResult SendGenerateTtsRequest(long remoteId)
    {
        var result =
            _connectionFactory.WithCatalogueConnection(conn => conn.GenerateTtsRequest(remoteId));

        // Every status other than the enum's default value counts as ready; only the default means
        // generation is still in progress.
        if (result != default(GetTtsResultStatuses))
        {
            return GenerateTtsResult.IsReadyToDownload;
        }

        return GenerateTtsResult.InProgress;
    }

    public IObservable<Unit> DownloadMappingFile(Guid audioId)
    {
        return ObservableFactory.CreateUnit(() =>
        {
            // FlatMap merges the nested option, so a missing publication and a publication without
            // synchrobook info both give None, and the observable then finishes without
            // downloading anything.
            var synchrobook = _realmFactory
                .GetById<IPublication, Option<Synchrobook>>(audioId, p => p.SynchrobookInfo())
                .FlatMap(p => p)
                ;

            synchrobook
                .MatchSome(synchrobook =>
                {
                    _connectionFactory.AsLoggedUser(conn =>
                    {
                        var response = conn.GetAudioMapping(synchrobook.AudioRemoteId, synchrobook.EbookRemoteId, synchrobook.EbookVersion);

                        StoreMapping(synchrobook, response);
                    }, true);
                });
        });
    }

    private void StoreMapping(Synchrobook synchrobook, AudioMappingResponse response)
    {
        if (synchrobook == null)
        {
            throw new ArgumentNullException(nameof(synchrobook));
        }

        if (response == null)
        {
            throw new ArgumentNullException(nameof(response));
        }


        this.Benchmark("StoreAudioMapping", () =>
        {
            this.LogDebug($"StoreAudioMapping started audio.Id={synchrobook.AudioRemoteId} mapping.Url={response.Url}");

            // Each call gets new random names, so the zip and the extracted mapping never share a
            // path with another call's files.
            var zipTempFileName = Guid.NewGuid().ToString();
            var mappingTempFileName = Guid.NewGuid().ToString();

            using (var httpClient = HttpHandlerFactory.CreateClient(HttpHandlerKind.General))
            {
                try
                {
                    // The download is copied in full and its stream closed before the zip is
                    // opened from the same path.
                    using (var stream = _fileService.CreateTempFileStream(zipTempFileName))
                    using (var data = httpClient.GetStreamAsync(response.Url).GetAwaiter().GetResult())
                    {
                        data.CopyTo(stream);
                    }

                    var unpackedTempPath = _fileService.GetPathToTempFile(mappingTempFileName);

                    using (var zipFile = System.IO.Compression.ZipFile.OpenRead(_fileService.GetPathToTempFile(zipTempFileName)))
                    {
                        // Single throws if the archive holds no entries or more than one.
                        var entry = zipFile.Entries.Single();

                        this.LogDebug($"StoreAudioMapping found zipped mapping entry {entry.Name}");

                        using (var zipFileStream = entry.Open())
                        using (var tempMappingFileStream = System.IO.File.OpenWrite(unpackedTempPath))
                        {
                            zipFileStream.CopyTo(tempMappingFileStream);
                        }
                    }
                    this.LogDebug($"StoreAudioMapping this stored mapping in temporary file {mappingTempFileName}");

                    _realmFactory.UseRepository<IPublicationRepository>(repo =>
                    {
                        // ValueOrFailure throws when no audiobook matches the remote id, and the
                        // finally block below still removes the temp files.
                        var book = repo.GetAudiobookByRemoteId(synchrobook.AudioRemoteId).ValueOrFailure();

                        _fileService.StoreAudioMapping(book, unpackedTempPath);
                    });

                    this.LogDebug($"StoreAudioMapping stored audio mapping for audio id={synchrobook.AudioRemoteId}");
                }
                finally
                {
                    // Both temp files are removed whether or not the steps succeeded, even when
                    // the extraction never created the second file.
                    _fileService.RemoveTempFile(zipTempFileName);
                    _fileService.RemoveTempFile(mappingTempFileName);
                }
            }
            this.LogDebug($"StoreAudioMapping audio.Id={synchrobook.AudioRemoteId} finished");
        });
    }
}
