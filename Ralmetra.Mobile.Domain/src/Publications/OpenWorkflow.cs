/*
 * Decides how to open a publication or a sample for the current user's unlimited-access state,
 * then hands off to the subclass's error and navigation hooks. For publications, TryOpen may first
 * adjust a synchrobook's presentation mode, then OpenInner checks unlimited rights and may swap to
 * a linked retail version. OpenEbook verifies the file and OpenPublication picks reader or player.
 * Several helpers change a publication's presentation mode in place through
 * UpdatePresentationMode, so later steps see the adjusted mode. Samples follow a separate, shorter
 * path: only ebook samples are opened, after a file check when downloaded.
 */
using System;
using System.IO;
using System.Reactive;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Linq;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Domain.Publications
{
    public abstract class OpenWorkflow : IOpenWorkflow
    {
        /// <summary>
        /// Both file services are resolved once from the container in the constructor and used only
        /// for accessibility checks and for path logging.
        /// </summary>
        private readonly IPublicationFileService _fileService;
        private readonly ISampleFileService _sampleFileService;

        /// <summary>
        /// Platform hooks: subclasses display errors and perform navigation; this class only
        /// decides which hook to call.
        /// </summary>
        protected abstract void ShowError(string title, string msg);
        protected abstract void NavigateToReader(IEbook ebook);
        protected abstract void NavigateToReader(ISample sample);
        protected abstract void NavigateToPlayer(IPublication publication);

        protected OpenWorkflow(IContainer container)
        {
            _fileService = container.Resolve<IPublicationFileService>();
            _sampleFileService = container.Resolve<ISampleFileService>();
        }

        public bool TryOpen(IPublication publication, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent = false)
        {
            if (publication == null) throw new ArgumentNullException(nameof(publication));
            if (unlimitedInfo == null) throw new ArgumentNullException(nameof(unlimitedInfo));

            if (publication.IsSynchrobook)
            {
                // Adjust only when the user has no unlimited reading right at all, or has only
                // library unlimited and this publication isn't library-unlimited.
                if (!unlimitedInfo.CanReadUnlimited() || (unlimitedInfo.CanReadLibraryUnlimited() && !publication.IsLibraryUnlimitedOrDefault()))
                {
                    if (publication.IsEbook)
                    {
                        publication = PrepareOpenInAvailablePresentationMode((IEbook)publication, unlimitedInfo)
                            .ValueOr(publication);
                    }
                    else
                    {
                        // ValueOrFailure throws when the audiobook has no linked ebook. If the
                        // helper returns Some, the audiobook is replaced by its linked ebook for
                        // the rest of the flow.
                        publication = PrepareOpenInAvailablePresentationMode(((IAudiobook)publication).LinkedEbook.ValueOrFailure(), unlimitedInfo)
                            .ValueOr(publication);
                    }
                }
            }

            // Opening proceeds only with some downloaded content, unless the caller explicitly
            // allows opening content that isn't downloaded.
            if (publication.HasAnyDownloadedContent() || openNotDownloadedContent)
            {
                OpenInner(publication, unlimitedInfo, openNotDownloadedContent);
                return true;
            }

            // Nothing to open locally, but for a standalone unlimited audiobook the user can't
            // access, an error is shown and true is returned because the request was handled.
            // False means nothing was opened or reported.
            if (publication is IAudiobook audio && IsSingleAudioUnlimitedWithoutAccess(audio, unlimitedInfo) && unlimitedInfo.CanDownloadUnlimited())
            {
                ShowOpenError(StringResources.BookDownloadErrorTitle, StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription, unlimitedInfo);
                return true;
            }

            return false;
        }

        public bool TryOpen(ISample sample)
        {
            if (sample == null) throw new ArgumentNullException(nameof(sample));

            // Only ebook samples are opened; any other sample returns false.
            return OpenInner(sample);
        }

        /// <summary>
        /// Mostly works by changing the ebook's presentation mode and returning None. It returns
        /// Some(ebook) in only one case: audio was requested, the user has library unlimited, and
        /// the ebook is library-unlimited but its audiobook is not. Example: Audio is requested,
        /// the audiobook is unlimited and the ebook is retail. The checks at 90, 95 and 102 don't
        /// apply, so the branch at 118 switches the mode to Ebook.
        /// </summary>
        private static Option<IPublication> PrepareOpenInAvailablePresentationMode(IEbook ebook, IUnlimitedInfo unlimitedInfo)
        {
            var requestedPresentationMode = ebook.PresentationMode;
            var canReadEbookInRetailMode = !ebook.IsUnlimited;

            return ebook.LinkedAudiobook.Match(audioVersion =>
            {
                var canReadAudioInRetailMode = !audioVersion.IsUnlimited;

                // The audio version is owned in retail, so the requested audio mode stands.
                if (requestedPresentationMode == PresentationMode.Audio && canReadAudioInRetailMode)
                {
                    return Option.None<IPublication>();
                }

                if (requestedPresentationMode == PresentationMode.Audio && unlimitedInfo.CanReadLibraryUnlimited() &&
                    !audioVersion.IsLibraryUnlimitedOrDefault() && ebook.IsLibraryUnlimitedOrDefault())
                {
                    ((IPublication)ebook).UpdatePresentationMode(PresentationMode.Ebook);
                    return Option.Some<IPublication>(ebook);
                }

                // Neither version is retail, so there is no alternative mode to switch to.
                if (!canReadAudioInRetailMode && !canReadEbookInRetailMode)
                {
                    return Option.None<IPublication>();
                }

                if (requestedPresentationMode == PresentationMode.Ebook)
                {
                    // An unlimited-only ebook is switched to audio; the check at 102 guarantees
                    // the audio version is retail here.
                    if (canReadEbookInRetailMode)
                    {
                        return Option.None<IPublication>();
                    }

                    ((IPublication)ebook).UpdatePresentationMode(PresentationMode.Audio);
                    return Option.None<IPublication>();
                }

                if (requestedPresentationMode == PresentationMode.Audio)
                {
                    if (canReadAudioInRetailMode)
                    {
                        return Option.None<IPublication>();
                    }

                    ((IPublication)ebook).UpdatePresentationMode(PresentationMode.Ebook);
                }
                return Option.None<IPublication>();
            }, () =>
            {
                // Without a linked audiobook, audio mode can't be served, so it falls back to
                // Ebook.
                if (requestedPresentationMode == PresentationMode.Audio)
                {
                    ((IPublication)ebook).UpdatePresentationMode(PresentationMode.Ebook);
                }

                return Option.None<IPublication>();
            });
        }

        private void OpenInner(IPublication publication, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent)
        {
            // Manual ebooks skip every unlimited and TTS check and go straight to the file check.
            if (publication.IsManual && publication.IsEbook)
            {
                OpenEbook((IEbook)publication, unlimitedInfo, openNotDownloadedContent);
                return;
            }

            // May replace an unreadable unlimited publication with its linked retail counterpart,
            // so the checks below run on that version.
            publication = CheckUnlimitedVersionState(publication, unlimitedInfo);

            if (publication.IsUnlimited)
            {
                if (!unlimitedInfo.CanReadUnlimited())
                {
                    // NeedSync gets its own message; any other lack of access uses the generic
                    // unlimited message.
                    var msg = unlimitedInfo.GetUnlimitedAccess() == UnlimitedAccess.NeedSync ? StringResources.err_unlimited_need_sync : StringResources.err_unlimited_access;
                    ShowOpenError(StringResources.UnableToOpen, msg, unlimitedInfo);
                    return;
                }

                // CanUserOpenPublication can also change an ebook's presentation mode as a side
                // effect before its result is used.
                if (!CanUserOpenPublication(publication, unlimitedInfo) ||
                    (unlimitedInfo.CanReadLibraryUnlimited() && !publication.IsLibraryUnlimitedOrDefault()))
                {
                    ShowOpenError(StringResources.UnableToOpen, StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription, unlimitedInfo);
                    return;
                }
            }

            HandleTtsPresentationMode(publication, unlimitedInfo);

            // A publication that is neither ebook nor audio is silently ignored.
            if (publication.IsEbook)
            {
                OpenEbook((IEbook)publication, unlimitedInfo, openNotDownloadedContent);
            }
            else if (publication.IsAudio)
            {
                OpenPublication(publication, unlimitedInfo);
            }
        }

        private bool OpenInner(ISample sample)
        {
            if (sample.IsEbook)
            {
                OpenSample(sample);
                return true;
            }

            return false;
        }

        private void ShowOpenError(string title, string msg, IUnlimitedInfo unlimitedInfo)
        {
            // Messages are compared by string value. The two access-denied messages are replaced
            // with the device-limit hint when the server error is DeviceLimitReached.
            if (msg == StringResources.err_unlimited_access || msg == StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription)
            {
                if (unlimitedInfo.ErrorCode == Core.Comm.Packets.Responses.Unlimited.UnlimitedError.DeviceLimitReached)
                {
                    msg = StringResources.DeviceLimitReachedHint;
                }
            }

            ShowError(title, msg);
        }

        private void OpenSample(ISample sample)
        {
            // Samples that aren't downloaded skip the file check and are treated as openable.
            var canOpen = sample.IsDownloaded ? _sampleFileService.CheckSampleIsAccessible(sample) : Option.Some<Unit, Exception>(Unit.Default);
            canOpen.Match(_ =>
                {
                    if (sample.IsEbook)
                    {
                        NavigateToReader(sample);
                    }
                },
                e =>
                {
                    ShowError(StringResources.UnableToOpen, StringResources.ExternalStorageWithSampleNotAvailable);
                    // The failure is logged with the sample's absolute path for diagnosis.
                    this.LogReport(e, $"{nameof(OpenSample)} path: {_sampleFileService.GetSampleAbsolutePath(sample)}");
                });
        }

        private void OpenEbook(IEbook ebook, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent)
        {
            this.LogDebug($"{nameof(OpenEbook)} try to open remoteId={ebook.RemoteId}");
            // When opening not-downloaded content is allowed, there is no local epub to check, so
            // the check is bypassed.
            var canOpen = openNotDownloadedContent ? Option.Some<Unit, Exception>(Unit.Default) : _fileService.CheckEpubIsAccessible(ebook);
            canOpen.Match(_ =>
                {
                    if (ebook.PresentationMode == PresentationMode.Audio)
                    {
                        // Audio mode is dropped only when a linked audiobook exists and is
                        // trashed; with no linked audiobook the mode is left unchanged.
                        if (ebook.LinkedAudiobook.Where(x => x.IsTrashed).HasValue)
                        {
                            ((IPublication)ebook).UpdatePresentationMode(PresentationMode.Ebook);
                        }
                    }

                    OpenPublication(ebook, unlimitedInfo);
                },
                e =>
                {
                    // A missing file gets a distinct message; any other failure is reported as
                    // unavailable storage.
                    var msg = e is FileNotFoundException ? StringResources.EbookFileMissing : StringResources.ExternalStorageWithPublicationNotAvailable;
                    ShowError(StringResources.UnableToOpen, msg);
                    this.LogReport(e, $"{nameof(OpenEbook)} path:{_fileService.GetEpubAbsolutePath(ebook)}");
                });
        }

        private void OpenPublication(IPublication publication, IUnlimitedInfo unlimitedInfo)
        {
            // The analytics event is published before navigation. A synchrobook audiobook
            // redirected at 265 publishes it twice: once for itself and once for its ebook.
            AnalyticsEvents.PublicationOpenRequested.Publish(publication.Title, publication.Author, publication.RemoteId);

            if (publication.IsEbook)
            {
                // Ebooks in any other presentation mode fall through with no navigation.
                switch (publication.PresentationMode)
                {
                    case PresentationMode.Ebook:
                        NavigateToReader((IEbook)publication);
                        break;
                    case PresentationMode.Audio:
                        NavigateToPlayer(publication);
                        break;
                }
            }
            else if (publication.IsAudio)
            {
                var audiobook = (IAudiobook)publication;

                if (audiobook.IsSynchrobook && CanOpenPlayerWithEbook(audiobook, unlimitedInfo))
                {
                    // Recursing with the linked ebook lets the ebook's presentation mode choose
                    // between reader and player.
                    audiobook.LinkedEbook.Match(ebook => OpenPublication(ebook, unlimitedInfo), () => NavigateToPlayer(publication));
                }
                else
                {
                    NavigateToPlayer(publication);
                }
            }
        }

        private bool CanOpenPlayerWithEbook(IAudiobook audiobook, IUnlimitedInfo unlimitedInfo)
        {
            // Returns false when there is no linked ebook or it is trashed, and true for a
            // retail-bought ebook. Otherwise unlimited reading is needed, and a
            // non-library-unlimited ebook also needs a non-library user.
            return audiobook.LinkedEbook.Map(ebook =>
            {
                if (ebook.IsTrashed) return false;

                if (ebook.HasEbookBoughtInRetail) return true;

                return ebook.IsLibraryUnlimitedOrDefault()
                    ? unlimitedInfo.CanReadUnlimited()
                    : unlimitedInfo.CanReadUnlimited() && !unlimitedInfo.IsLibrary;
            }).ValueOr(false);
        }

        private static IPublication CheckUnlimitedVersionState(IPublication publication, IUnlimitedInfo unlimitedInfo)
        {
            // Only an unlimited publication the user can't read is swapped. The replacement must
            // be a non-unlimited linked version; otherwise the original is returned unchanged.
            if (publication.IsUnlimited)
            {
                if (!unlimitedInfo.CanReadUnlimited() || (unlimitedInfo.CanReadLibraryUnlimited() && !publication.IsLibraryUnlimitedOrDefault()))
                {
                    if (publication.IsEbook)
                    {
                        var ebook = (IEbook)publication;
                        return ebook.LinkedAudiobook.Where(x => !x.IsUnlimited).Map(audio => (IPublication)audio).ValueOr(ebook);
                    }

                    if (publication.IsAudio)
                    {
                        var audio = (IAudiobook)publication;
                        return audio.LinkedEbook.Where(x => !x.IsUnlimited).Map(ebook => (IPublication)ebook).ValueOr(publication);
                    }
                }
            }

            return publication;
        }

        private static bool CanUserOpenPublication(IPublication publication, IUnlimitedInfo unlimitedInfo)
        {
            // For ebooks this never returns false. It may only switch an audio-mode ebook to Ebook
            // when the linked audiobook is unlimited and the user has neither kind of audio
            // access.
            if (publication.IsEbook)
            {
                if (publication.PresentationMode == PresentationMode.Audio &&
                    !unlimitedInfo.CanAccessAudio && !unlimitedInfo.CanAccessSingleAudiobook)
                {
                    var ebook = (IEbook)publication;
                    if (ebook.LinkedAudiobook.Where(x => x.IsUnlimited).HasValue)
                    {
                        ebook.UpdatePresentationMode(PresentationMode.Ebook);
                    }
                }
            }

            if (publication.IsAudio)
            {
                var audio = (IAudiobook)publication;
                if (audio.IsUnlimited)
                {
                    // An unlimited audiobook paired with an ebook needs general audio access.
                    if (audio.LinkedEbook.HasValue && !unlimitedInfo.CanAccessAudio)
                    {
                        return false;
                    }
                }

                // A standalone unlimited audiobook needs single-audiobook access.
                if (IsSingleAudioUnlimitedWithoutAccess(audio, unlimitedInfo))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsSingleAudioUnlimitedWithoutAccess(IAudiobook audio, IUnlimitedInfo unlimitedInfo)
        {
            // Standalone means no linked ebook; both IsAudio and IsUnlimited must also hold.
            return audio.IsAudio && audio.IsUnlimited && audio.LinkedEbook.HasValue == false && !unlimitedInfo.CanAccessSingleAudiobook;
        }

        public static void HandleTtsPresentationMode(IPublication publication, IUnlimitedInfo unlimitedInfo)
        {
            // Applies only to retail ebooks currently in audio mode whose linked audiobook is TTS.
            // They are switched to Ebook when the user has neither general nor single-audiobook
            // access.
            if (publication.IsEbook && !publication.IsUnlimited)
            {
                if (publication.PresentationMode == PresentationMode.Audio)
                {
                    var userInfo = unlimitedInfo;
                    var ebook = (IEbook)publication;
                    if (ebook.LinkedAudiobook.Where(x => x.IsTts).HasValue && !userInfo.CanAccessAudio && !userInfo.CanAccessSingleAudiobook)
                    {
                        ebook.UpdatePresentationMode(PresentationMode.Ebook);
                    }
                }
            }
        }
    }
}
