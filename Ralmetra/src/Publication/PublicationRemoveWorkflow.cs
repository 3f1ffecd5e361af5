/*
 * Deletes publications from the device by removing their files through the file service and their
 * records through the remove repository, each call inside one realm scope. A publication currently
 * loaded in the player or open in the ebook viewer is skipped. RemovePublication handles a single
 * item by local id and reports success. CheckAndRemoveExpiredPublications sweeps every publication
 * with an expired license and decides, per ebook, whether its linked TTS audiobook files may also
 * go. Exceptions are reported as PublicationRemoveWorkflowException and swallowed, so callers see
 * false or nothing.
 */
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Collections;
using Optional.Unsafe;
using System;
using System.Linq;
using Ralmetra.Exceptions;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Player;
using Ralmetra.Viewer;
using static Ralmetra.Extensions.PlaybackServiceExtensions;

namespace Ralmetra.Publication
{
    public class PublicationRemoveWorkflow : IPublicationRemoveWorkflow
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IRalmetraPlaybackService _ralmetraPlaybackService;

        private readonly IPublicationFileService _fileService;

        private readonly IViewerStateService _viewerStateService;

        public PublicationRemoveWorkflow(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            
            _realmFactory = container.Resolve<IRealmFactory>();
            _ralmetraPlaybackService = container.Resolve<IRalmetraPlaybackService>();
            _fileService = container.Resolve<IPublicationFileService>();
            _viewerStateService = container.Resolve<IViewerStateService>();
        }

        /// <summary>
        /// Returns true only when the publication is found and removable and both steps finish.
        /// Files are removed before the record, and if either step throws, the catch returns false.
        /// </summary>
        public bool RemovePublication(Guid localId)
        {
            const string methodName = nameof(RemovePublication);
            
            this.LogDebug(methodName);

            try
            {
                var removed = _realmFactory.WithRealm(realm =>
                {
                    var publicationRepo = _realmFactory.GetRealmRepository<IPublicationRemoveRepository>(realm);

                    var publicationOption = publicationRepo.GetPublicationById(localId);

                    return publicationOption.Match(publication =>
                    {
                        this.LogDebug($"{methodName} RemoteId: {publication.RemoteId}.");

                        if (!CanRemovePublication(publication))
                        {
                            return false;
                        }

                        RemovePublicationFiles(publication);
                        publicationRepo.DeletePublication(publication);
                        return true;
                    }, () =>
                    {
                        this.LogWarning($"{methodName} unable to find publication with LocalId: {localId}.");
                        return false;
                    });
                });

                return removed;
            }
            catch (Exception ex)
            {
                this.LogReport(new PublicationRemoveWorkflowException(ex), methodName);
                return false;
            }
        }
        
         
        /// <summary>
        /// An ebook's linked audiobook files are removed only when that audiobook is TTS and
        /// canDeleteTts is true. The default of true applies to single removals.
        /// </summary>
        private void RemovePublicationFiles(IPublication publication, bool canDeleteTts = true)
        {
            _fileService.RemovePublicationFiles(publication.FileName);

            if (publication.IsEbook)
            {
                var ebook = (IEbook) publication;

                if ((ebook.LinkedAudiobook.Map(x => x.IsTts).ValueOr(false) && canDeleteTts))
                {
                    ebook.LinkedAudiobook.MatchSome(tts => _fileService.RemovePublicationFiles(tts.FileName));
                }
            }
        }         

        public void CheckAndRemoveExpiredPublications()
        {
            this.LogDebug(nameof(CheckAndRemoveExpiredPublications));

            try
            {
                _realmFactory.WithRealm(realm =>
                {
                    var publicationRepo = _realmFactory.GetRealmRepository<IPublicationRemoveRepository>(realm);

                    var expiredPublications = publicationRepo.GetPublicationsWithExpiredLicense().ToList();

                    // An empty sweep returns before logging the count.
                    if (expiredPublications.IsEmpty())
                    {
                        return;
                    }

                    this.LogDebug(
                        $"{(nameof(CheckAndRemoveExpiredPublications))} RemoteIds count {expiredPublications.Count}.");
                    foreach (var publication in expiredPublications)
                    {
                        // Items in use are skipped, and the sweep continues with the next one.
                        if (!CanRemovePublication(publication))
                        {
                            continue;
                        }

                        // For an ebook with TTS content, the TTS files are kept when the linked
                        // audiobook is itself in the expired list, since that audiobook is its own
                        // entry in this same loop. If HasTtsContent is true but no audiobook is
                        // linked, ValueOrFailure throws and the catch ends the sweep.
                        var canDeleteAudiobookTts = true;
                        if (publication.IsEbook)
                        {
                            var ebook = (IEbook) publication;
                            if (ebook.HasTtsContent)
                            {
                                var idOfTts = ebook.LinkedAudiobook.Map(x => x.LocalId).ValueOrFailure();
                                var currentTts =
                                    expiredPublications.FirstOrNone(x =>
                                        x.LocalId == idOfTts); //Find in expired publications
                                canDeleteAudiobookTts =
                                    currentTts.Map(_ => false).ValueOr(true);
                            }
                        }

                        RemovePublicationFiles(publication, canDeleteAudiobookTts);
                        // The same flag is passed to the repository, so record deletion follows
                        // the same decision as file deletion.
                        publicationRepo.DeletePublication(publication, canDeleteAudiobookTts);
                    }
                });
            }
            catch (Exception ex)
            {
                this.LogReport(new PublicationRemoveWorkflowException(ex), nameof(CheckAndRemoveExpiredPublications));
            }
        }

        private bool CanRemovePublication(IPublication publication)
        {
            // A publication the playback service is initialized with is never removed.
            if (_ralmetraPlaybackService.IsInitializedWith(publication))
            {
                return false;
            }

            // With no ebook open in the viewer, removal is allowed. Otherwise it is allowed only
            // when the open ebook's id differs from this publication's LocalId.
            return _viewerStateService.CurrentEbookId.Match(
                currentEbookId => currentEbookId != publication.LocalId,
                () => true);
        }
    }
}
