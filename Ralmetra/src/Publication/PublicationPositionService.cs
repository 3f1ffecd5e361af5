/*
 * Copies a reading position from an audiobook to its paired ebook. It loads the audiobook's
 * audio-to-text mapping, decodes the audiobook's last access position, maps it to an epub chapter
 * and offset, and saves that as the ebook's local position. The result is an observable of Option:
 * Some(Unit) means the step completed, and None carries the exception. Failures in loading or
 * mapping therefore arrive as values. Dependencies come only through the constructor, and nothing
 * is kept between calls.
 */
using System.Reactive;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Player;
using Ralmetra.Core.Audio;
using Realms;
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Publication
{
    public class PublicationPositionService : IPublicationPositionService
    {
        private readonly IAudioContentService _audioContentService;
        private readonly IRealmFactory _realmFactory;
        
        public PublicationPositionService(IAudioContentService audioContentService, IRealmFactory realmFactory)
        {            
            _audioContentService = audioContentService ?? throw new ArgumentNullException(nameof(audioContentService));            
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
        }
                
        public IObservable<Option<Unit, Exception>> MapPositionFromAudiobook(
            Guid audiobookId, Guid ebookId)
        {
            // Each mapping result feeds one inner observable. Once that inner sequence emits,
            // Dispose is called on the mapping result.
            return _audioContentService.GetMappingFileForAudioWithError(audiobookId)
                .SelectMany(mapping => MapAudioToEpubPosition(
                    mapping, audiobookId, ebookId)
                    .Do(_ => mapping.Dispose()));
        }

        private IObservable<Option<Unit, Exception>> MapAudioToEpubPosition(
            Option<OptimizedAudioMeta, Exception> mappingOrNot, Guid audiobookId, Guid ebookId)
        {
            // If loading the mapping failed, that exception is passed on as None without opening
            // the database.
            return mappingOrNot.Match(
                mapping =>
                {
                    return ObservableFactory.CreateSingle(() =>
                    {
                        try
                        {
                            _realmFactory.WithRealm(realm =>
                            {
                                var pubRepo = _realmFactory.GetRealmRepository<IPublicationRepository>(realm);
                                // ValueOrFailure throws when either publication is missing. The
                                // catch below turns that throw into None carrying the exception.
                                var audiobook = pubRepo.GetAudiobookById(audiobookId).ValueOrFailure();
                                var ebook = pubRepo.GetEbookById(ebookId).ValueOrFailure();

                                // An absent last position gives None. Otherwise the decoded
                                // chapter index is cast to int and mapped together with the
                                // offset, and a null mapping result becomes None through
                                // SomeNotNull. In every None case the ebook keeps its stored
                                // position, yet the result is still Some(Unit).
                                var ebookPositionOption = audiobook.LastAccessPosition
                                    .Map(EpubPosition.decodePosition)
                                    .FlatMap(audioPosition => mapping.MapAudioToEpub((int)audioPosition.chapterIndex, audioPosition.position).SomeNotNull());
                                
                                ebookPositionOption.MatchSome(ebookPosition =>
                                {
                                    ebook.SaveLocalPosition(
                                        EpubPosition.encodeLastPos(
                                            ebookPosition.chapterIndex, ebookPosition.position));
                                });
                            });
                        }
                        catch (Exception ex)
                        {
                            this.LogError(nameof(MapAudioToEpubPosition), ex);

                            return Option.None<Unit, Exception>(ex);
                        }

                        return Option.Some<Unit, Exception>(Unit.Default);
                    });
                },
                error => Observable.Return(Option.None<Unit, Exception>(error)));
        }       
    }
}
