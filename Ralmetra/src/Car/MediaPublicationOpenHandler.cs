using System;
using System.Linq;
using System.Reactive;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Car
{
    /// <summary>
    /// Decides whether a publication picked in the car can be played (licence, unlimited access,
    /// audio on the device); the platform opens it. An ebook plays through its linked audiobook;
    /// a synchrobook shown as audio needs audio access like an audiobook.
    /// </summary>
    public abstract class MediaPublicationOpenHandler : IMediaPublicationOpenHandler
    {
        private readonly IRealmFactory _realmFactory;

        protected MediaPublicationOpenHandler(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public CarPublicationStatus GetPublicationStatus(IPublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            var licenseState = publication.CheckLicenseState();
            if (licenseState == PublicationLicenseState.Expired)
            {
                return CarPublicationStatus.BookLicenseIsExpired;
            }

            var audio = (publication as IEbook)?.LinkedAudiobook.Map(a => (IPublication)a).ValueOr(publication) ?? publication;
            if (audio.IsUnlimited)
            {
                var unlimited = _realmFactory.GetRealmRepository<IUnlimitedInfoRepository>(RealmHolder.Instance).GetCurrent();
                if (!unlimited.CanReadUnlimited())
                {
                    return unlimited.GetUnlimitedAccess() == UnlimitedAccess.NeedSync
                        ? CarPublicationStatus.UnlimitedNeedSync
                        : CarPublicationStatus.UnlimitedCannotRead;
                }
                var playsAudio = audio.IsAudio || audio.PresentationMode == Mobile.Common.Data.PresentationMode.Audio;
                if (playsAudio && (!unlimited.CanAccessAudio || !unlimited.CanAccessSingleAudiobook))
                {
                    return CarPublicationStatus.UnlimitedCannotPlay;
                }
                if (unlimited.IsLibrary && !audio.IsLibraryUnlimited.ValueOr(false))
                {
                    return CarPublicationStatus.UnlimitedCannotPlay;
                }
            }

            if (IsAudioOnDevice(audio))
            {
                return CarPublicationStatus.CanBeOpened;
            }
            return licenseState == PublicationLicenseState.NotAvailableForDownload
                ? CarPublicationStatus.BookLicenseNotAvailableForDownload
                : CarPublicationStatus.AudioContentNotDownloaded;
        }

        /// <summary>An audiobook plays when the chapter it opens at is on the device.</summary>
        private static bool IsAudioOnDevice(IPublication publication)
        {
            if (publication is not IAudiobook audiobook)
            {
                return publication.HasAudioContentDownloaded;
            }
            var chapterIndex = audiobook.OpenPosition
                .Filter(EpubPosition.isPositionEncoded)
                .Map(position => (int)EpubPosition.decodePosition(position).chapterIndex)
                .ValueOr(0);
            return (audiobook.Chapters ?? Enumerable.Empty<Mobile.Db.Audio.Models.IAudioChapter>())
                .Any(chapter => chapter.FileIndex == chapterIndex && chapter.IsDownloaded);
        }

        public abstract IObservable<Unit> OpenPublication(IPublication publication);
    }
}
