/*
 * Uses mocks to check how PublicationAvailabilityService chooses which shelf publications to show,
 * which to offer for playback and which to list as recently read. Before every test, Setup builds
 * a fresh repository mock, a fresh platform mock and twelve publication mocks: standalone ebooks
 * and audiobooks, plus linked ebook and audiobook pairs in retail, unlimited and mixed variants.
 * Tests set IPlatformInfo.HideAudiobooks and what the repository returns, build a new service
 * around the platform mock, and call one of its queries with the repository. They then assert
 * membership, order, count or the thrown exception. The helper methods at the bottom share the
 * mock fields, so they must run after Setup and before the query under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;

using Moq;

using NUnit.Framework;

using Optional;

namespace Ralmetra.Tests.Shelf
{
    /// <summary>
    /// Tests rely on Setup recreating the mock fields, so setups made in one test do not carry into
    /// the next; the Guid fields below are assigned when the instance is built and tie each mock to
    /// the id that the shelf and ordering assertions look up.
    /// </summary>
    [TestFixture]
    public class PublicationAvailabilityServiceTests
    {
        /// <summary>
        /// The service receives this repository mock as a method argument, not through its
        /// constructor; tests stub GetAllShelvePublications for the shelf and playback queries and
        /// GetAllDownloadedAndAccessedPublications for the recently read query.
        /// </summary>
        private Mock<IPublicationRepository> _repository;

        /// <summary>
        /// Passed to the service constructor; its HideAudiobooks value is the setting that most
        /// tests vary.
        /// </summary>
        private Mock<IPlatformInfo> _platform;
        
        /// <summary>
        /// Standalone retail items: the ebook has no linked audiobook and no audio content, and the
        /// audiobook has no linked ebook and no ebook content.
        /// </summary>
        private Mock<IEbook> _ebookInRetail;
        private Mock<IAudiobook> _audiobookInRetail;
        /// <summary>
        /// Two halves of one retail pair; each reports content of the other kind and links to the
        /// other through LinkedAudiobook and LinkedEbook.
        /// </summary>
        private Mock<IEbook> _synchrobookInRetailEbook;
        private Mock<IAudiobook> _synchrobookInRetailAudio;
        
        /// <summary>
        /// Unlimited counterparts of the four retail mocks above; they differ only in IsUnlimited
        /// returning true and in their ids.
        /// </summary>
        private Mock<IEbook> _ebookInUnlimited;
        private Mock<IAudiobook> _audiobookInUnlimited;
        private Mock<IEbook> _synchrobookInUnlimitedEbook;
        private Mock<IAudiobook> _synchrobookInUnlimitedAudio;

        /// <summary>
        /// Mixed pair: a retail ebook linked to an unlimited audiobook.
        /// </summary>
        private Mock<IEbook> _synchEbookInRetail;
        private Mock<IAudiobook> _synchAudioInUnlimited;

        /// <summary>
        /// Mixed pair the other way round: an unlimited ebook linked to a retail audiobook.
        /// </summary>
        private Mock<IEbook> _synchEbookInUnlimited;
        private Mock<IAudiobook> _synchAudioInRetail;

        /// <summary>
        /// Fixed ids returned by each mock's LocalId, so membership and order assertions can find a
        /// publication in a result list.
        /// </summary>
        private readonly Guid _ebookInRetailId = Guid.NewGuid();
        private readonly Guid _audiobookInRetailId = Guid.NewGuid();
        private readonly Guid _synchrobookInRetailEbookId = Guid.NewGuid();
        private readonly Guid _synchrobookInRetailAudioId = Guid.NewGuid();
        
        private readonly Guid _ebookInUnlimitedId = Guid.NewGuid();
        private readonly Guid _audiobookInUnlimitedId = Guid.NewGuid();
        private readonly Guid _synchrobookInUnlimitedEbookId = Guid.NewGuid();
        private readonly Guid _synchrobookInUnlimitedAudioId = Guid.NewGuid();

        private readonly Guid _synchEbookInRetailId = Guid.NewGuid();
        private readonly Guid _synchAudioInUnlimitedId = Guid.NewGuid();

        private readonly Guid _synchEbookInUnlimitedId = Guid.NewGuid();
        private readonly Guid _synchAudioInRetailId = Guid.NewGuid();
        
        [SetUp]
        public void Setup()
        {
            // Every mock is new for each test. FirstDownloadDate is Now for all of them here;
            // CreateSutForOrderingTests later replaces it with fixed values, because in Moq a
            // later setup of the same property overrides an earlier one.
            _repository = new Mock<IPublicationRepository>();
            _platform = new Mock<IPlatformInfo>();

            _ebookInRetail = new Mock<IEbook>();
            // The standalone mocks set the kind flags, IsSynchrobook and an empty link, so the
            // retail ebook reads as ebook-only with no partner.
            _ebookInRetail.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _ebookInRetail.SetupGet(x => x.IsUnlimited).Returns(false);
            _ebookInRetail.SetupGet(x => x.IsEbook).Returns(true);
            _ebookInRetail.SetupGet(x => x.IsAudio).Returns(false);
            _ebookInRetail.SetupGet(x => x.HasAudioContent).Returns(false);
            _ebookInRetail.SetupGet(x => x.LocalId).Returns(_ebookInRetailId);
            _ebookInRetail.SetupGet(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());
            _ebookInRetail.SetupGet(x => x.IsSynchrobook).Returns(false);
            
            _audiobookInRetail = new Mock<IAudiobook>();
            _audiobookInRetail.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _audiobookInRetail.SetupGet(x => x.IsUnlimited).Returns(false);
            _audiobookInRetail.SetupGet(x => x.IsEbook).Returns(false);
            _audiobookInRetail.SetupGet(x => x.IsAudio).Returns(true);
            _audiobookInRetail.SetupGet(x => x.HasEbookContent).Returns(false);
            _audiobookInRetail.SetupGet(x => x.LocalId).Returns(_audiobookInRetailId);
            _audiobookInRetail.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());
            _audiobookInRetail.SetupGet(x => x.IsSynchrobook).Returns(false);
            
            // The ebook half of the pair is created without its link, because the link needs the
            // audio mock's Object and that mock does not exist yet.
            _synchrobookInRetailEbook = new Mock<IEbook>();
            _synchrobookInRetailEbook.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchrobookInRetailEbook.SetupGet(x => x.IsUnlimited).Returns(false);
            _synchrobookInRetailEbook.SetupGet(x => x.IsEbook).Returns(true);
            _synchrobookInRetailEbook.SetupGet(x => x.IsAudio).Returns(false);
            _synchrobookInRetailEbook.SetupGet(x => x.HasAudioContent).Returns(true);
            _synchrobookInRetailEbook.SetupGet(x => x.LocalId).Returns(_synchrobookInRetailEbookId);

            _synchrobookInRetailAudio = new Mock<IAudiobook>();
            _synchrobookInRetailAudio.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchrobookInRetailAudio.SetupGet(x => x.IsUnlimited).Returns(false);
            _synchrobookInRetailAudio.SetupGet(x => x.IsEbook).Returns(false);
            _synchrobookInRetailAudio.SetupGet(x => x.IsAudio).Returns(true);
            _synchrobookInRetailAudio.SetupGet(x => x.HasEbookContent).Returns(true);
            _synchrobookInRetailAudio.SetupGet(x => x.LocalId).Returns(_synchrobookInRetailAudioId);

            // Links are set only after both mocks of the pair exist. Each points at the other's
            // Object, so you can go from either half to its partner and back.
            _synchrobookInRetailEbook.SetupGet(x => x.LinkedAudiobook).Returns(_synchrobookInRetailAudio.Object.Some());
            _synchrobookInRetailAudio.SetupGet(x => x.LinkedEbook).Returns(_synchrobookInRetailEbook.Object.Some());
            
            _ebookInUnlimited = new Mock<IEbook>();
            _ebookInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _ebookInUnlimited.SetupGet(x => x.IsUnlimited).Returns(true);
            _ebookInUnlimited.SetupGet(x => x.IsEbook).Returns(true);
            _ebookInUnlimited.SetupGet(x => x.IsAudio).Returns(false);
            _ebookInUnlimited.SetupGet(x => x.HasAudioContent).Returns(false);
            _ebookInUnlimited.SetupGet(x => x.LocalId).Returns(_ebookInUnlimitedId);
            _ebookInUnlimited.SetupGet(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());
            _ebookInUnlimited.SetupGet(x => x.IsSynchrobook).Returns(false);
            
            _audiobookInUnlimited = new Mock<IAudiobook>();
            _audiobookInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _audiobookInUnlimited.SetupGet(x => x.IsUnlimited).Returns(true);
            _audiobookInUnlimited.SetupGet(x => x.IsEbook).Returns(false);
            _audiobookInUnlimited.SetupGet(x => x.IsAudio).Returns(true);
            _audiobookInUnlimited.SetupGet(x => x.HasEbookContent).Returns(false);
            _audiobookInUnlimited.SetupGet(x => x.LocalId).Returns(_audiobookInUnlimitedId);
            _audiobookInUnlimited.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());
            _audiobookInUnlimited.SetupGet(x => x.IsSynchrobook).Returns(false);
            
            _synchrobookInUnlimitedEbook = new Mock<IEbook>();
            _synchrobookInUnlimitedEbook.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchrobookInUnlimitedEbook.SetupGet(x => x.IsUnlimited).Returns(true);
            _synchrobookInUnlimitedEbook.SetupGet(x => x.IsEbook).Returns(true);
            _synchrobookInUnlimitedEbook.SetupGet(x => x.IsAudio).Returns(false);
            _synchrobookInUnlimitedEbook.SetupGet(x => x.HasAudioContent).Returns(true);
            _synchrobookInUnlimitedEbook.SetupGet(x => x.LocalId).Returns(_synchrobookInUnlimitedEbookId);

            _synchrobookInUnlimitedAudio = new Mock<IAudiobook>();
            _synchrobookInUnlimitedAudio.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchrobookInUnlimitedAudio.SetupGet(x => x.IsUnlimited).Returns(true);
            _synchrobookInUnlimitedAudio.SetupGet(x => x.IsEbook).Returns(false);
            _synchrobookInUnlimitedAudio.SetupGet(x => x.IsAudio).Returns(true);
            _synchrobookInUnlimitedAudio.SetupGet(x => x.HasEbookContent).Returns(true);
            _synchrobookInUnlimitedAudio.SetupGet(x => x.LocalId).Returns(_synchrobookInUnlimitedAudioId);

            _synchrobookInUnlimitedEbook.SetupGet(x => x.LinkedAudiobook).Returns(_synchrobookInUnlimitedAudio.Object.Some());
            _synchrobookInUnlimitedAudio.SetupGet(x => x.LinkedEbook).Returns(_synchrobookInUnlimitedEbook.Object.Some());

            // Built the same way as the retail pair, but the linked audiobook reports IsUnlimited
            // true while this ebook reports false.
            _synchEbookInRetail = new Mock<IEbook>();
            _synchEbookInRetail.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchEbookInRetail.SetupGet(x => x.IsUnlimited).Returns(false);
            _synchEbookInRetail.SetupGet(x => x.IsEbook).Returns(true);
            _synchEbookInRetail.SetupGet(x => x.IsAudio).Returns(false);
            _synchEbookInRetail.SetupGet(x => x.HasAudioContent).Returns(true);
            _synchEbookInRetail.SetupGet(x => x.LocalId).Returns(_synchEbookInRetailId);

            _synchAudioInUnlimited = new Mock<IAudiobook>();
            _synchAudioInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchAudioInUnlimited.SetupGet(x => x.IsUnlimited).Returns(true);
            _synchAudioInUnlimited.SetupGet(x => x.IsEbook).Returns(false);
            _synchAudioInUnlimited.SetupGet(x => x.IsAudio).Returns(true);
            _synchAudioInUnlimited.SetupGet(x => x.HasEbookContent).Returns(true);
            _synchAudioInUnlimited.SetupGet(x => x.LocalId).Returns(_synchAudioInUnlimitedId);

            _synchEbookInRetail.SetupGet(x => x.LinkedAudiobook).Returns(_synchAudioInUnlimited.Object.Some());
            _synchAudioInUnlimited.SetupGet(x => x.LinkedEbook).Returns(_synchEbookInRetail.Object.Some());
            
            _synchEbookInUnlimited = new Mock<IEbook>();
            _synchEbookInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchEbookInUnlimited.SetupGet(x => x.IsUnlimited).Returns(true);
            _synchEbookInUnlimited.SetupGet(x => x.IsEbook).Returns(true);
            _synchEbookInUnlimited.SetupGet(x => x.IsAudio).Returns(false);
            _synchEbookInUnlimited.SetupGet(x => x.HasAudioContent).Returns(true);
            _synchEbookInUnlimited.SetupGet(x => x.LocalId).Returns(_synchEbookInUnlimitedId);

            _synchAudioInRetail = new Mock<IAudiobook>();
            _synchAudioInRetail.SetupGet(x => x.FirstDownloadDate).Returns(DateTimeOffset.Now);
            _synchAudioInRetail.SetupGet(x => x.IsUnlimited).Returns(false);
            _synchAudioInRetail.SetupGet(x => x.IsEbook).Returns(false);
            _synchAudioInRetail.SetupGet(x => x.IsAudio).Returns(true);
            _synchAudioInRetail.SetupGet(x => x.HasEbookContent).Returns(true);
            _synchAudioInRetail.SetupGet(x => x.LocalId).Returns(_synchAudioInRetailId);

            // Completes the second mixed pair; both halves report content of the other kind, as in
            // the uniform pairs.
            _synchEbookInUnlimited.SetupGet(x => x.LinkedAudiobook).Returns(_synchAudioInRetail.Object.Some());
            _synchAudioInRetail.SetupGet(x => x.LinkedEbook).Returns(_synchEbookInUnlimited.Object.Some());
        }

        [Test]
        public void EbookInRetail_Is_Always_On_List()
        {
            // Puts all twelve publications on the shelf; the retail ebook is expected in the
            // result whether HideAudiobooks is false or true.
            SetupRepositoryWithAllBookKind();
            
            AssertPublicationIsOnList(false, _ebookInRetailId);
            AssertPublicationIsOnList(true, _ebookInRetailId);
        }

        [Test]
        public void AudiobookInRetail_Is_On_List_When_HideAudiobooks_Is_False()
        {
            SetupRepositoryWithAllBookKind();
            
            AssertPublicationIsOnList(false, _audiobookInRetailId);
            // With HideAudiobooks true, the standalone audiobook must drop out of the list.
            AssertPublicationIsNotOnList(true, _audiobookInRetailId);
        }

        [Test]
        public void EbookIsRetail_As_Part_Of_Synchrobook_In_Retail_Is_Always_On_List()
        {
            SetupRepositoryWithAllBookKind();
            
            // Only the ebook half of the pair is expected, whatever HideAudiobooks is. The audio
            // half is in the repository list but is never shown, so the pair appears once.
            AssertPublicationIsOnList(false, _synchrobookInRetailEbookId);
            AssertPublicationIsOnList(true, _synchrobookInRetailEbookId);
            
            AssertPublicationIsNotOnList(false,  _synchrobookInRetailAudioId);
            AssertPublicationIsNotOnList(true, _synchrobookInRetailAudioId);
        }

        [Test]
        public void EbookInUnlimited_Is_Always_On_List()
        {
            SetupRepositoryWithAllBookKind();
            
            AssertPublicationIsOnList(false, _ebookInUnlimitedId);
            AssertPublicationIsOnList(true, _ebookInUnlimitedId);
        }
        
        [Test]
        public void AudiobookInUnlimited_Is_On_List_When_HideAudiobooks_Is_False()
        {
            SetupRepositoryWithAllBookKind();
            
            // Same expectation as for the retail audiobook: only the HideAudiobooks flag decides,
            // and IsUnlimited does not change the result.
            AssertPublicationIsOnList(false, _audiobookInUnlimitedId);
            AssertPublicationIsNotOnList(true, _audiobookInUnlimitedId);
        }
        
        [Test]
        public void EbookIsUnlimited_As_Part_Of_Synchrobook_In_Unlimited_Is_Always_On_List()
        {
            SetupRepositoryWithAllBookKind();
            
            // The unlimited pair behaves like the retail pair: the ebook half shows and the audio
            // half does not, even though SetupRepositoryWithAllBookKind lists the audio half
            // first.
            AssertPublicationIsOnList(false, _synchrobookInUnlimitedEbookId);
            AssertPublicationIsOnList(true, _synchrobookInUnlimitedEbookId);
            
            AssertPublicationIsNotOnList(false, _synchrobookInUnlimitedAudioId);
            AssertPublicationIsNotOnList(true, _synchrobookInUnlimitedAudioId);
        }
        
        [Test]
        public void For_Synchrobook_Ebook_In_Retail_Audio_InUnlimited_Ebook_Part_Of_Synchrobook_Is_Always_On_List()
        {
            SetupRepositoryWithAllBookKind();
            
            // A mixed pair still shows only its ebook half, here with a retail ebook and an
            // unlimited audiobook.
            AssertPublicationIsOnList(false, _synchEbookInRetailId);
            AssertPublicationIsOnList(true, _synchEbookInRetailId);
            
            AssertPublicationIsNotOnList(false, _synchAudioInUnlimitedId);
            AssertPublicationIsNotOnList(true, _synchAudioInUnlimitedId);
        }
        
        [Test]
        public void
            For_Synchrobook_Ebook_InUnlimited_Audio_InRetail_Available_Part_Of_Synchrobook_Depends_On_User_Unlimited_State()
        {
            SetupRepositoryWithAllBookKind();

            // These assertions expect the unlimited ebook half on the list and the retail audio
            // half off it for both flag values, the same outcome as every other pair in this
            // fixture.
            AssertPublicationIsOnList(false, _synchEbookInUnlimitedId);
            AssertPublicationIsOnList(true, _synchEbookInUnlimitedId);
            
            AssertPublicationIsNotOnList(false, _synchAudioInRetailId);
            AssertPublicationIsNotOnList(true, _synchAudioInRetailId);
        }
        
       [Test]
        public void AvailablePublicationsForPlayback_OnlyPublicationsWithAudioDownloadedContent()
        {
            // HideAudiobooks is false, so the flag cannot remove the audiobooks; among the four
            // shelf items, only HasAudioContentDownloaded varies.
            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllShelvePublications()).Returns(new List<IPublication>()
            {
                _ebookInRetail.Object,
                _audiobookInRetail.Object,
                _synchrobookInRetailEbook.Object,
                _audiobookInUnlimited.Object
            });

            // Setup on a property acts like SetupGet here. The two items returning true are
            // expected in the result; the two returning false are not.
            _ebookInRetail.Setup(x => x.HasAudioContentDownloaded).Returns(false);
            _audiobookInRetail.Setup(x => x.HasAudioContentDownloaded).Returns(true);
            _synchrobookInRetailEbook.Setup(x => x.HasAudioContentDownloaded).Returns(true);
            _audiobookInUnlimited.Setup(x => x.HasAudioContentDownloaded).Returns(false);

            var sut = new PublicationAvailabilityService(_platform.Object);

            var availablePublications = sut.AvailablePublicationsForPlayback(_repository.Object).ToList();

            Assert.AreEqual(false, availablePublications.Select(x => x.LocalId).Contains(_ebookInRetailId));
            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_audiobookInRetailId));
            // The pair's ebook half qualifies through its own HasAudioContentDownloaded, even
            // though its linked audiobook is not in the repository list.
            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_synchrobookInRetailEbookId));
            Assert.AreEqual(false, availablePublications.Select(x => x.LocalId).Contains(_audiobookInUnlimitedId));
        }

        [Test]
        public void AvailablePublications_ReturnsAllPublications_ReadAndUnreadFiltersAreActive()
        {
            // EndDate is not stubbed in this test, so combining Read and Unread is expected to
            // keep both items whatever their read state.
            var sut = CreateSutForFilterTests();

            // It.IsAny called outside a Moq setup just returns default(ShelfSortOrder), so the
            // query runs with the enum's zero value as the sort order.
            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    It.IsAny<ShelfSortOrder>())
                .ToList();

            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_ebookInRetailId));
            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_audiobookInRetailId));
        }

        /// <summary>
        /// Two retail items only, with HideAudiobooks false so that flag cannot remove the
        /// audiobook; any difference in the result comes from the filter kind.
        /// </summary>
        private PublicationAvailabilityService CreateSutForFilterTests()
        {
            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllShelvePublications()).Returns(new List<IPublication>()
            {
                _ebookInRetail.Object,
                _audiobookInRetail.Object
            });

            return new PublicationAvailabilityService(_platform.Object);
        }

        [Test]
        public void AvailablePublications_ReturnsOnlyReadPublication_ReadFilterIsActive()
        {
            // EndDate Some marks the ebook as finished and None leaves the audiobook unfinished;
            // the Read filter is expected to keep only the ebook.
            _ebookInRetail.SetupGet(x => x.EndDate).Returns(DateTimeOffset.Now.Some());
            _audiobookInRetail.SetupGet(x => x.EndDate).Returns(Option.None<DateTimeOffset>());

            var sut = CreateSutForFilterTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read, It.IsAny<ShelfSortOrder>())
                .ToList();

            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_ebookInRetailId));
            Assert.AreEqual(false, availablePublications.Select(x => x.LocalId).Contains(_audiobookInRetailId));
        }

        [Test]
        public void AvailablePublications_ReturnsOnlyUnreadPublication_UnreadFilterIsActive()
        {
            // Same read states as the Read test, so Unread must return the exact opposite: only
            // the audiobook.
            _ebookInRetail.SetupGet(x => x.EndDate).Returns(DateTimeOffset.Now.Some());
            _audiobookInRetail.SetupGet(x => x.EndDate).Returns(Option.None<DateTimeOffset>());

            var sut = CreateSutForFilterTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Unread, It.IsAny<ShelfSortOrder>())
                .ToList();

            Assert.AreEqual(false, availablePublications.Select(x => x.LocalId).Contains(_ebookInRetailId));
            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_audiobookInRetailId));
        }

        [Test]
        public void AvailablePublications_ReturnAllDownloadedPublications_OnlyDownloadedIsActive()
        {
            // EndDate is set, but OnlyDownloaded is passed alone, so the expected result follows
            // HasAnyDownloadedContent: true for the ebook and false for the audiobook.
            _ebookInRetail.SetupGet(x => x.EndDate).Returns(DateTimeOffset.Now.Some());
            _audiobookInRetail.SetupGet(x => x.EndDate).Returns(Option.None<DateTimeOffset>());

            _ebookInRetail.Setup(x => x.HasAnyDownloadedContent()).Returns(true);
            _audiobookInRetail.Setup(x => x.HasAnyDownloadedContent()).Returns(false);

            var sut = CreateSutForFilterTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.OnlyDownloaded, It.IsAny<ShelfSortOrder>())
                .ToList();

            Assert.AreEqual(true, availablePublications.Select(x => x.LocalId).Contains(_ebookInRetailId));
            Assert.AreEqual(false, availablePublications.Select(x => x.LocalId).Contains(_audiobookInRetailId));
        }

        [Test]
        public void
            AvailablePublications_PublicationsAreOrderedByFirstDownloadDateDesc_SortingByLatelyAdded()
        {
            // The first download dates from CreateSutForOrderingTests rise from audiobookInRetail
            // to ebookInRetail to audiobookInUnlimited to ebookInUnlimited, one day apart; sorted
            // newest first, that gives the four ids asserted below.
            var sut = CreateSutForOrderingTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    ShelfSortOrder.ByLatelyAdded)
                .ToList();

            Assert.AreEqual(_ebookInUnlimitedId, availablePublications[0].LocalId);
            Assert.AreEqual(_audiobookInUnlimitedId, availablePublications[1].LocalId);
            Assert.AreEqual(_ebookInRetailId, availablePublications[2].LocalId);
            Assert.AreEqual(_audiobookInRetailId, availablePublications[3].LocalId);
        }

        [Test]
        public void
            AvailablePublications_PublicationsAreOrderedByLastAccessThenByFirstDownloadDate_SortingByLatelyOpened()
        {
            // Only the two retail items have a LastAccess, and audiobookInRetail's is later than
            // ebookInRetail's, so they lead in that order. The two with None follow, ordered by
            // first download date, newest first: ebookInUnlimited before audiobookInUnlimited.
            var sut = CreateSutForOrderingTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    ShelfSortOrder.ByLatelyOpened)
                .ToList();

            Assert.AreEqual(_audiobookInRetailId, availablePublications[0].LocalId);
            Assert.AreEqual(_ebookInRetailId, availablePublications[1].LocalId);
            Assert.AreEqual(_ebookInUnlimitedId, availablePublications[2].LocalId);
            Assert.AreEqual(_audiobookInUnlimitedId, availablePublications[3].LocalId);
        }

        [Test]
        public void
            AvailablePublications_PublicationsAreOrderedByReadingProgressThenByFirstDownloadDate_SortingByProgress()
        {
            // ReadingProgress is 100 for audiobookInUnlimited, 50 for ebookInUnlimited and
            // audiobookInRetail, and 0 for ebookInRetail; the tie at 50 is expected to go to
            // ebookInUnlimited, which has the later first download date.
            var sut = CreateSutForOrderingTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    ShelfSortOrder.ByProgress)
                .ToList();

            Assert.AreEqual(_audiobookInUnlimitedId, availablePublications[0].LocalId);
            Assert.AreEqual(_ebookInUnlimitedId, availablePublications[1].LocalId);
            Assert.AreEqual(_audiobookInRetailId, availablePublications[2].LocalId);
            Assert.AreEqual(_ebookInRetailId, availablePublications[3].LocalId);
        }

        [Test]
        public void
            AvailablePublications_PublicationsAreOrderedByTitleThenByLastWordInAuthor_SortingByTitle()
        {
            // Titles split the items into 'a' (audiobookInRetail, ebookInUnlimited) and 'b'
            // (ebookInRetail, audiobookInUnlimited). Within a title, ties are broken by the
            // author's last word, so author 'a c' counts as 'c' and puts audiobookInUnlimited
            // after ebookInRetail's 'b'; the full string 'a c' would sort before 'b'.
            var sut = CreateSutForOrderingTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    ShelfSortOrder.ByTitle)
                .ToList();

            Assert.AreEqual(_audiobookInRetailId, availablePublications[0].LocalId);
            Assert.AreEqual(_ebookInUnlimitedId, availablePublications[1].LocalId);
            Assert.AreEqual(_ebookInRetailId, availablePublications[2].LocalId);
            Assert.AreEqual(_audiobookInUnlimitedId, availablePublications[3].LocalId);
        }

        [Test]
        public void
            AvailablePublications_PublicationsAreOrderedByLastWordInAuthorThanByTitle_SortingByAuthor()
        {
            // The authors' last words are a, b, c and b. The two 'b' items are then ordered by
            // title, 'a' for ebookInUnlimited before 'b' for ebookInRetail, which with this data
            // gives the same order as the title sort.
            var sut = CreateSutForOrderingTests();

            var availablePublications = sut
                .AvailablePublications(_repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread,
                    ShelfSortOrder.ByAuthor)
                .ToList();

            Assert.AreEqual(_audiobookInRetailId, availablePublications[0].LocalId);
            Assert.AreEqual(_ebookInUnlimitedId, availablePublications[1].LocalId);
            Assert.AreEqual(_ebookInRetailId, availablePublications[2].LocalId);
            Assert.AreEqual(_audiobookInUnlimitedId, availablePublications[3].LocalId);
        }

        [Test]
        public void
            AvailablePublications_ThrowsArgumentOutOfRangeException_SortOrderIsNotSupported()
        {
            // int.MaxValue cast to the enum matches no named member. ToList inside the lambda
            // forces enumeration, so the exception is caught whether it is thrown at the call or
            // while the results are iterated.
            var sut = CreateSutForOrderingTests();
            Assert.Throws<ArgumentOutOfRangeException>(() =>
                sut.AvailablePublications(
                    _repository.Object, ShelfFilterKind.Read | ShelfFilterKind.Unread, (ShelfSortOrder)int.MaxValue)
                    .ToList());
        }

        [Test]
        public void AvailableRecentlyRead_RepositoryIsNull_ThrowsANE()
        {
            // The result is not enumerated here, so the null check must happen when
            // AvailableRecentlyRead is called, not on first enumeration of its result.
            Assert.Throws<ArgumentNullException>(() =>
                new PublicationAvailabilityService(_platform.Object).AvailableRecentlyRead(null, 12));
        }

        [Test]
        public void AvailableRecentlyRead_MaxCountIsLessThanZero_ThrowsArgumentOutOfRangeException()
        {
            // -1 is the largest value that is expected to be rejected; this check must also happen
            // at call time, without enumeration.
            Assert.Throws<ArgumentOutOfRangeException>(() => new PublicationAvailabilityService(_platform.Object)
                .AvailableRecentlyRead(_repository.Object, -1));
        }

        [Test]
        public void AvailableRecentlyRead_PlatformInfoHideAudiobooksIsSet_ReturnsEbookWithoutAudiobook()
        {
            var ebook = CreateEbookMock();
            var audiobook = CreateAudiobookMock();
            // With no linked ebook the audiobook is standalone, so HideAudiobooks true is expected
            // to remove it and leave the ebook as the only result.
            audiobook.Setup(x => x.LinkedEbook).Returns(Option.None<IEbook>());

            _platform.Setup(x => x.HideAudiobooks).Returns(true);
            _repository.Setup(x => x.GetAllDownloadedAndAccessedPublications())
                .Returns([ebook.Object, audiobook.Object]);

            var sut = new PublicationAvailabilityService(_platform.Object);

            var recentlyRead = sut.AvailableRecentlyRead(_repository.Object, 12).ToList();

            Assert.Multiple(() =>
            {
                Assert.AreEqual(1, recentlyRead.Count);
                Assert.IsTrue(recentlyRead.First().IsEbook);
            });
        }

        [Test]
        public void AvailableRecentlyRead_ServiceReturnedDuplicates_ReturnsOnlyOneObject()
        {
            var ebook = CreateEbookMock();

            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            // Enumerable.Repeat yields the same object 100 times; the service is expected to
            // collapse those repeats into one entry.
            _repository.Setup(x => x.GetAllDownloadedAndAccessedPublications())
                .Returns(Enumerable.Repeat(ebook.Object, 100));

            var sut = new PublicationAvailabilityService(_platform.Object);

            var recentlyRead = sut.AvailableRecentlyRead(_repository.Object, 12).ToList();

            Assert.Multiple(() =>
            {
                Assert.AreEqual(1, recentlyRead.Count);
                Assert.IsTrue(recentlyRead.First().IsEbook);
            });
        }

        [Test]
        public void AvailableRecentlyRead_EbookWasRead_ReturnsEbook()
        {
            var ebook = CreateEbookMock();

            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllDownloadedAndAccessedPublications())
                .Returns([ebook.Object]);

            var sut = new PublicationAvailabilityService(_platform.Object);

            var recentlyRead = sut.AvailableRecentlyRead(_repository.Object, 12).ToList();

            Assert.Multiple(() =>
            {
                Assert.AreEqual(1, recentlyRead.Count);
                Assert.IsTrue(recentlyRead.First().IsEbook);
            });
        }

        [Test]
        public void AvailableRecentlyRead_SingleAudiobookWasListened_ReturnsAudiobook()
        {
            var audiobook = CreateAudiobookMock();
            // With HideAudiobooks false, a standalone audiobook is kept and returned as the only
            // item.
            audiobook.Setup(x => x.LinkedEbook).Returns(Option.None<IEbook>());

            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllDownloadedAndAccessedPublications())
                .Returns([audiobook.Object]);

            var sut = new PublicationAvailabilityService(_platform.Object);

            var recentlyRead = sut.AvailableRecentlyRead(_repository.Object, 12).ToList();

            Assert.Multiple(() =>
            {
                Assert.AreEqual(1, recentlyRead.Count);
                Assert.IsTrue(recentlyRead.First().IsAudio);
            });
        }

        [Test]
        public void AvailableRecentlyRead_UserReadMoreBooksThantCurrentLimit_ReturnsExpectedMaxCount()
        {
            // Five separate mock objects with a maxCount of 3: the result is expected to be cut to
            // exactly 3.
            var ebook1 = CreateEbookMock();
            var ebook2 = CreateEbookMock();
            var ebook3 = CreateEbookMock();
            var ebook4 = CreateEbookMock();
            var ebook5 = CreateEbookMock();

            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllDownloadedAndAccessedPublications()).Returns([
                ebook1.Object,
                ebook2.Object,
                ebook3.Object,
                ebook4.Object,
                ebook5.Object,
            ]);

            var sut = new PublicationAvailabilityService(_platform.Object);

            var recentlyRead = sut.AvailableRecentlyRead(_repository.Object, 3).ToList();

            Assert.AreEqual(3, recentlyRead.Count);
        }

        /// <summary>
        /// Minimal ebook mock with only the kind flags set; every other member returns Moq's
        /// default, so tests add the setups they need.
        /// </summary>
        private static Mock<IEbook> CreateEbookMock()
        {
            var mock = new Mock<IEbook>();
            mock.Setup(x => x.IsAudio).Returns(false);
            mock.Setup(x => x.IsEbook).Returns(true);
            return mock;
        }

        /// <summary>
        /// Minimal audiobook mock; tests that need it standalone set LinkedEbook to None
        /// themselves.
        /// </summary>
        private static Mock<IAudiobook> CreateAudiobookMock()
        {
            var mock = new Mock<IAudiobook>();
            mock.Setup(x => x.IsAudio).Returns(true);
            mock.Setup(x => x.IsEbook).Returns(false);
            return mock;
        }

        /// <summary>
        /// Both membership helpers delegate to VerifyPublicationOnList, which builds a new service
        /// for each flag value.
        /// </summary>
        private void AssertPublicationIsOnList(bool hideAudiobooks, Guid publicationId)
        {
            VerifyPublicationOnList(hideAudiobooks, publicationId, true);
        }

        private void AssertPublicationIsNotOnList(bool hideAudiobooks,Guid publicationId)
        {
            VerifyPublicationOnList(hideAudiobooks, publicationId, false);
        }

        private void VerifyPublicationOnList(bool hideAudiobooks, Guid publicationId, bool exists)
        {
            // The repository stub stays as the test set it; only HideAudiobooks is reset before
            // each check, so two checks in one test see the same shelf with different flag values.
            _platform.Setup(x => x.HideAudiobooks).Returns(hideAudiobooks);
            
            var sut = new PublicationAvailabilityService(_platform.Object);
            
            // Uses the overload of AvailablePublications that takes only the repository, unlike
            // the filter and ordering tests, which also pass a filter kind and a sort order.
            var availablePublications = sut.AvailablePublications(_repository.Object).ToList();

            Assert.AreEqual(exists, availablePublications.Select(x => x.LocalId).Contains(publicationId));
        }

        private void SetupRepositoryWithAllBookKind()
        {
            // Registers all twelve mocks as the shelf. Every pair has both halves in the list, and
            // two pairs list the audio half before the ebook half.
            _repository.Setup(x => x.GetAllShelvePublications()).Returns(new List<IPublication>()
            {
                _ebookInRetail.Object,
                _audiobookInRetail.Object,
                _synchrobookInRetailEbook.Object,
                _synchrobookInRetailAudio.Object,
                _ebookInUnlimited.Object,
                _audiobookInUnlimited.Object,
                _synchrobookInUnlimitedAudio.Object,
                _synchrobookInUnlimitedEbook.Object,
                _synchAudioInUnlimited.Object,
                _synchEbookInRetail.Object,
                _synchEbookInUnlimited.Object,
                _synchAudioInRetail.Object,
            });
        }

        private PublicationAvailabilityService CreateSutForOrderingTests()
        {
            // Four standalone items with HideAudiobooks false. The setups below overwrite the
            // FirstDownloadDate set in Setup and add LastAccess, Title, Author and
            // ReadingProgress, so the ordering tests work on fixed data.
            _platform.Setup(x => x.HideAudiobooks).Returns(false);
            _repository.Setup(x => x.GetAllShelvePublications()).Returns(new List<IPublication>()
            {
                _ebookInRetail.Object,
                _audiobookInRetail.Object,
                _ebookInUnlimited.Object,
                _audiobookInUnlimited.Object
            });

            // Oldest first download but the latest LastAccess, with title 'a', author 'a' and
            // progress 50.
            _audiobookInRetail.SetupGet(x => x.FirstDownloadDate).Returns(new DateTimeOffset(2022, 1, 1, 0, 0, 0,
                TimeSpan.FromHours(1)));
            _audiobookInRetail.SetupGet(x => x.LastAccess).Returns(new DateTimeOffset(2022, 1, 4, 0, 0, 0,
                TimeSpan.FromHours(1)).Some());
            _audiobookInRetail.SetupGet(x => x.Title).Returns("a");
            _audiobookInRetail.SetupGet(x => x.Author).Returns("a");
            _audiobookInRetail.SetupGet(x => x.ReadingProgress).Returns(50);

            // Newest first download and no LastAccess, with title 'a', author 'b' and progress 50,
            // the same progress as audiobookInRetail.
            _ebookInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(new DateTimeOffset(2022, 1, 4, 0, 0, 0,
                TimeSpan.FromHours(1)));
            _ebookInUnlimited.SetupGet(x => x.LastAccess).Returns(Option.None<DateTimeOffset>());
            _ebookInUnlimited.SetupGet(x => x.Title).Returns("a");
            _ebookInUnlimited.SetupGet(x => x.Author).Returns("b");
            _ebookInUnlimited.SetupGet(x => x.ReadingProgress).Returns(50);

            _audiobookInUnlimited.SetupGet(x => x.FirstDownloadDate).Returns(new DateTimeOffset(2022, 1, 3, 0, 0,
                0,
                TimeSpan.FromHours(1)));
            _audiobookInUnlimited.SetupGet(x => x.LastAccess).Returns(Option.None<DateTimeOffset>());
            _audiobookInUnlimited.SetupGet(x => x.Title).Returns("b");
            // Author with two words; the title and author sorts are expected to use only its last
            // word 'c'.
            _audiobookInUnlimited.SetupGet(x => x.Author).Returns("a c");
            _audiobookInUnlimited.SetupGet(x => x.ReadingProgress).Returns(100);

            // Second-oldest first download and a LastAccess earlier than audiobookInRetail's, with
            // title 'b', author 'b' and progress 0, the lowest.
            _ebookInRetail.SetupGet(x => x.FirstDownloadDate).Returns(new DateTimeOffset(2022, 1, 2, 0, 0, 0,
                TimeSpan.FromHours(1)));
            _ebookInRetail.SetupGet(x => x.LastAccess).Returns(new DateTimeOffset(2022, 1, 3, 0, 0, 0,
                TimeSpan.FromHours(1)).Some());
            _ebookInRetail.SetupGet(x => x.Title).Returns("b");
            _ebookInRetail.SetupGet(x => x.Author).Returns("b");
            _ebookInRetail.SetupGet(x => x.ReadingProgress).Returns(0);

            return new PublicationAvailabilityService(_platform.Object);
        }
    }
}
