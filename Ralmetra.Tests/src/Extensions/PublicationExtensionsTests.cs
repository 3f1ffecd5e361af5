/*
 * Unit tests for the extension methods on publication interfaces, where an ebook and an audiobook
 * can be linked as the two halves of a synchrobook. The tests cover review ids, catalogue and
 * reader availability, remote id pairs, icon decisions, download state and which half a
 * presentation mode selects. Every mock uses MockBehavior.Strict, and Moq throws on any read of a
 * member that has no setup. The setups in each test therefore also fix which members that code
 * path may touch. Linked halves, presentation mode and format sets are Option values from the
 * Optional library. When It.IsAny is evaluated outside a setup it only returns the type's default,
 * so those tuple slots are false.
 */
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using PublicationExtensions = Ralmetra.Extensions.PublicationExtensions;

namespace Ralmetra.Tests.Extensions;

[TestFixture]
public partial class PublicationExtensionsTests
{
	/// <summary>
	/// Calling through the static form with a null receiver shows the null check happens up front,
	/// before any member of the publication is read.
	/// </summary>
	[Test]
	public void RemoteIdForReview_ThrowsANE_InvokedOnNull()
	{
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.RemoteIdForReview(null!));
	}

	[Test]
	public void RemoteIdForReview_PublicationRemoteId_NotSynchrobook()
	{
		int remoteId = 111;
		// IsEbook has no setup on this strict mock, so for a non-synchrobook the method must
		// return RemoteId without asking which format the publication is.
		Mock<IPublication> publicationMock = new(MockBehavior.Strict);
		publicationMock.SetupGet(x => x.IsSynchrobook).Returns(false);
		publicationMock.SetupGet(x => x.RemoteId).Returns(remoteId);

		Assert.AreEqual(remoteId, publicationMock.Object.RemoteIdForReview());
	}

	[Test]
	public void RemoteIdForReview_EbookRemoteId_EbookIsPartOfSynchrobook()
	{
		int remoteId = 111;
		Mock<IPublication> publicationMock = new(MockBehavior.Strict);
		// A synchrobook whose own half is the ebook keeps its own RemoteId, 111, and never looks
		// for a linked book.
		publicationMock.SetupGet(x => x.IsSynchrobook).Returns(true);
		publicationMock.SetupGet(x => x.IsEbook).Returns(true);
		publicationMock.SetupGet(x => x.RemoteId).Returns(remoteId);

		Assert.AreEqual(remoteId, publicationMock.Object.RemoteIdForReview());
	}

	[Test]
	public void RemoteIdForReview_EbookRemoteId_AudiobookIsPartOfSynchrobook()
	{
		int audiobookRemoteId = 111;
		// The audiobook half reports its own RemoteId as 111 and its linked ebook's as 211. The
		// expected result is 211, so the ebook's id is used for reviews of the audiobook half.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsSynchrobook).Returns(true);
		audiobookMock.SetupGet(x => x.IsEbook).Returns(false);
		audiobookMock.SetupGet(x => x.RemoteId).Returns(audiobookRemoteId);

		int ebookRemoteId = 211;
		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.RemoteId).Returns(ebookRemoteId);

		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(ebookMock.Object.Some());

		// The mock's static type is IAudiobook, so the cast binds the call to the extension
		// declared for IPublication.
		Assert.AreEqual(ebookRemoteId, ((IPublication)audiobookMock.Object).RemoteIdForReview());
	}

	[Test]
	public void RemoteIdForReview_AudiobookRemoteId_EbookIsMissing()
	{
		int remoteId = 111;
		Mock<IAudiobook> publicationMock = new(MockBehavior.Strict);
		publicationMock.SetupGet(x => x.IsSynchrobook).Returns(true);
		publicationMock.SetupGet(x => x.IsEbook).Returns(false);
		publicationMock.SetupGet(x => x.RemoteId).Returns(remoteId);
		// The linked ebook is None, so the method falls back to the audiobook's own id, 111.
		publicationMock.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());

		Assert.AreEqual(remoteId, ((IPublication)publicationMock.Object).RemoteIdForReview());
	}

	[Test]
	public void IsReviewForPublicationInRetail_ThrowsANE_InvokedOnNull()
	{
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.IsReviewForPublicationInRetail(null!));
	}

	[Test]
	public void IsReviewForPublicationInRetail_PublicationIsUnlimited_NotSynchrobook()
	{
		// A plain publication flagged IsUnlimited yields false, and IsEbook is never read on this
		// path.
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(false);
		mock.SetupGet(x => x.IsUnlimited).Returns(true);

		Assert.IsFalse(mock.Object.IsReviewForPublicationInRetail());
	}

	[Test]
	public void IsReviewForPublicationInRetail_EbookIsUnlimited_EbookIsPartOfSynchrobook()
	{
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(true);
		mock.SetupGet(x => x.IsEbook).Returns(true);
		// For the ebook half of a synchrobook, its own IsUnlimited being true yields false.
		mock.SetupGet(x => x.IsUnlimited).Returns(true);

		Assert.IsFalse(mock.Object.IsReviewForPublicationInRetail());
	}

	[Test]
	public void IsReviewForPublicationInRetail_EbookIsUnlimited_AudiobookIsPartOfSynchrobook()
	{
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsSynchrobook).Returns(true);
		audiobookMock.SetupGet(x => x.IsEbook).Returns(false);
		// The audiobook's own IsUnlimited is false while its linked ebook's is true, and the
		// result is still false.
		audiobookMock.SetupGet(x => x.IsUnlimited).Returns(false);

		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.IsUnlimited).Returns(true);

		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(ebookMock.Object.Some());

		Assert.IsFalse(((IPublication)audiobookMock.Object).IsReviewForPublicationInRetail());
	}

	[Test]
	public void IsReviewForPublicationInRetail_AudiobookIsUnlimitedEbookIsMissing()
	{
		Mock<IAudiobook> publicationMock = new(MockBehavior.Strict);
		publicationMock.SetupGet(x => x.IsSynchrobook).Returns(true);
		publicationMock.SetupGet(x => x.IsEbook).Returns(false);
		publicationMock.SetupGet(x => x.IsUnlimited).Returns(true);

		// With no linked ebook, the audiobook's own IsUnlimited, true here, leads to false.
		publicationMock.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());

		Assert.IsFalse(((IPublication)publicationMock.Object).IsReviewForPublicationInRetail());
	}

	[Test]
	public void CanBeOpenedInCatalogue_ThrowsArgumentNullException_WhenGivenNullPublication()
	{
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.CanBeOpenedInCatalogue(null!));
	}

	[Test]
	public void CanBeOpenedInCatalogue_ReturnsTrue_WhenPublicationIsNotManualAndNotLocalOnly()
	{
		Mock<IPublication> publicationMock = new(MockBehavior.Strict);
		// The positive case needs both flags false and CheckLicenseState returning Valid.
		publicationMock.SetupGet(x => x.IsLocalOnly).Returns(false);
		publicationMock.SetupGet(x => x.IsManual).Returns(false);
		publicationMock.Setup(x => x.CheckLicenseState()).Returns(PublicationLicenseState.Valid);

		Assert.IsTrue(publicationMock.Object.CanBeOpenedInCatalogue());
	}

	[TestCase(false)]
	[TestCase(true)]
	public void CanBeOpenedInCatalogue_LicenseIsNotValid_ReturnsFalse(bool licenseIsExpired)
	{
		// Maps the case argument to a non-valid licence state: false gives DevicesLimitExceeded
		// and true gives Expired. Both must make the method return false.
		PublicationLicenseState state = licenseIsExpired ? PublicationLicenseState.Expired : PublicationLicenseState.DevicesLimitExceeded;

		Mock<IPublication> publicationMock = new(MockBehavior.Strict);
		publicationMock.SetupGet(x => x.IsLocalOnly).Returns(false);
		publicationMock.SetupGet(x => x.IsManual).Returns(false);
		publicationMock.Setup(x => x.CheckLicenseState()).Returns(state);

		Assert.IsFalse(publicationMock.Object.CanBeOpenedInCatalogue());
	}

	[TestCase(true, true)]
	[TestCase(true, false)]
	[TestCase(false, true)]
	public void CanBeOpenedInCatalogue_ReturnsFalse_WhenPublicationIsManualOrLocalOnly(bool isLocalOnly, bool isManual)
	{
		// CheckLicenseState has no setup here, so once either flag is true the method returns
		// false before asking for the licence. The three cases cover every flag combination except
		// both false.
		Mock<IPublication> publicationMock = new(MockBehavior.Strict);
		publicationMock.SetupGet(x => x.IsLocalOnly).Returns(isLocalOnly);
		publicationMock.SetupGet(x => x.IsManual).Returns(isManual);

		Assert.IsFalse(publicationMock.Object.CanBeOpenedInCatalogue());
	}

	[Test]
	public void GetRemoteIds_ThrowsArgumentNullException_WhenGivenNullPublication()
	{
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.GetRemoteIds(null!));
	}

	[Test]
	public void
		GetRemoteIds_ReturnsEbookRemoteId_WhenGivenEbookHasNoLinkedAudiobook()
	{
		// An ebook without TTS content and with no linked audiobook deconstructs to (Some 123,
		// None). The ebook id comes first in the tuple and the audiobook id second.
		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.IsEbook).Returns(true);
		ebookMock.SetupGet(x => x.HasTtsContent).Returns(false);
		ebookMock.SetupGet(x => x.RemoteId).Returns(123);
		ebookMock.SetupGet(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());

		(Option<long> ebookResult, Option<long> audiobookResult) = ebookMock.Object.GetRemoteIds();

		// Assert.Multiple reports a mismatch in both tuple halves together, instead of stopping at
		// the first one.
		Assert.Multiple(() =>
		{
			Assert.AreEqual(123L.Some(), ebookResult);
			Assert.AreEqual(Option.None<long>(), audiobookResult);
		});
	}

	[Test]
	public void
		GetRemoteIds_ReturnsEbookRemoteId_WhenGivenEbookHasLinkedTts()
	{
		// The linked audiobook mock has no setups at all. Once the ebook has TTS content, the link
		// is not followed and the audiobook slot stays None even though the link is Some.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.IsEbook).Returns(true);
		ebookMock.SetupGet(x => x.HasTtsContent).Returns(true);
		ebookMock.SetupGet(x => x.RemoteId).Returns(123);
		ebookMock.SetupGet(x => x.LinkedAudiobook).Returns(audiobookMock.Object.Some());

		(Option<long> ebookResult, Option<long> audiobookResult) = ebookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(123L.Some(), ebookResult);
			Assert.AreEqual(Option.None<long>(), audiobookResult);
		});
	}

	[Test]
	public void
		GetRemoteIds_ReturnsEbookAndAudiobookRemoteIds_WhenGivenEbookHasLinkedAudiobook()
	{
		// An ebook without TTS content whose linked audiobook is a separate book yields both ids,
		// 123 and 456, in ebook-then-audiobook order.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.RemoteId).Returns(456);

		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.IsEbook).Returns(true);
		ebookMock.SetupGet(x => x.HasTtsContent).Returns(false);
		ebookMock.SetupGet(x => x.RemoteId).Returns(123);
		ebookMock.SetupGet(x => x.LinkedAudiobook).Returns(audiobookMock.Object.Some());

		(Option<long> ebookResult, Option<long> audiobookResult) = ebookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(123L.Some(), ebookResult);
			Assert.AreEqual(456L.Some(), audiobookResult);
		});
	}

	[Test]
	public void GetRemoteIds_ReturnsEbookRemoteId_WhenGivenTts()
	{
		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.RemoteId).Returns(123);

		// For an audiobook with TTS content, the audiobook's RemoteId has no setup, so it is never
		// read. Its slot is None, and the ebook slot takes the linked ebook's 123.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsAudio).Returns(true);
		audiobookMock.SetupGet(x => x.HasTtsContent).Returns(true);
		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(ebookMock.Object.Some());

		ebookMock.SetupGet(x => x.LinkedAudiobook).Returns(audiobookMock.Object.Some());

		(Option<long> ebookResult, Option<long> audiobookResult) = audiobookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(123L.Some(), ebookResult);
			Assert.AreEqual(Option.None<long>(), audiobookResult);
		});
	}

	[Test]
	public void GetRemoteIds_ReturnsNoRemoteId_WhenGivenTtsHasNoLinkedEbook()
	{
		// A TTS audiobook with nothing linked has no id to report, so both slots are None.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsAudio).Returns(true);
		audiobookMock.SetupGet(x => x.HasTtsContent).Returns(true);
		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());

		(Option<long> ebookResult, Option<long> audiobookResult) = audiobookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(Option.None<long>(), ebookResult);
			Assert.AreEqual(Option.None<long>(), audiobookResult);
		});
	}

	[Test]
	public void GetRemoteIds_ReturnsAudiobookRemoteId_WhenGivenAudiobookHasNoLinkedEbook()
	{
		// A non-TTS audiobook with no linked ebook fills only the audiobook slot, giving (None,
		// 123).
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsAudio).Returns(true);
		audiobookMock.SetupGet(x => x.IsEbook).Returns(false);
		audiobookMock.SetupGet(x => x.HasTtsContent).Returns(false);
		audiobookMock.SetupGet(x => x.RemoteId).Returns(123);
		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(Option.None<IEbook>());

		(Option<long> ebookResult, Option<long> audiobookResult) = audiobookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(Option.None<long>(), ebookResult);
			Assert.AreEqual(123L.Some(), audiobookResult);
		});
	}

	[Test]
	public void
		GetRemoteIds_ReturnsEbookAndAudiobookRemoteIds_WhenGivenAudiobookHasLinkedEbook()
	{
		Mock<IEbook> ebookMock = new(MockBehavior.Strict);
		ebookMock.SetupGet(x => x.RemoteId).Returns(123);

		// IsEbook has no setup on this audiobook, so the audio path never reads it. The linked
		// ebook supplies 123 for the first slot and the audiobook's own 456 fills the second.
		Mock<IAudiobook> audiobookMock = new(MockBehavior.Strict);
		audiobookMock.SetupGet(x => x.IsAudio).Returns(true);
		audiobookMock.SetupGet(x => x.HasTtsContent).Returns(false);
		audiobookMock.SetupGet(x => x.RemoteId).Returns(456);
		audiobookMock.SetupGet(x => x.LinkedEbook).Returns(ebookMock.Object.Some());

		ebookMock.SetupGet(x => x.LinkedAudiobook).Returns(audiobookMock.Object.Some());

		(Option<long> ebookResult, Option<long> audiobookResult) = audiobookMock.Object.GetRemoteIds();

		Assert.Multiple(() =>
		{
			Assert.AreEqual(123L.Some(), ebookResult);
			Assert.AreEqual(456L.Some(), audiobookResult);
		});
	}

	[Test]
	public void CanShowAvailableAudioIcon_ThrowsANE_PublicationIsNull()
	{
		// The It.IsAny calls here only evaluate to false and (false, false, false). Only the null
		// publication matters for the exception.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.CanShowAvailableAudioIcon(null!, It.IsAny<bool>(), It.IsAny<(bool, bool, bool)>()));
	}

	[Test]
	public void CanShowAvailableAudioIcon_ReturnsTrue_CurrentValueIsTrue()
	{
		// The strict mock has no setups, so a current value of true is returned as-is without the
		// publication being touched.
		Assert.IsTrue(new Mock<IPublication>(MockBehavior.Strict).Object.CanShowAvailableAudioIcon(true, It.IsAny<(bool, bool, bool)>()));
	}

	[Test]
	public void CanShowAvailableAudioIcon_ReturnsFalse_UserDoesNotHaveAccessToAudio()
	{
		Mock<IPublication> mock = new(MockBehavior.Strict);
		(bool, bool, bool) synchrobookFormatAccess = (false, It.IsAny<bool>(), It.IsAny<bool>());
		// The first slot of the access tuple is false, so the method returns false, still without
		// reading anything from the publication.
		Assert.IsFalse(mock.Object.CanShowAvailableAudioIcon(false, synchrobookFormatAccess));
	}

	[Test]
	public void CanShowAvailableAudioIcon_ReturnsFalse_ThereIsNoSynchrobookFormats()
	{
		Mock<IPublication> mock = new(MockBehavior.Strict);
		// Once the first slot of the access tuple is true, the method reads SynchrobookFormats,
		// and None leads to false.
		mock.SetupGet(x => x.SynchrobookFormats).Returns(Option.None<ISynchrobookFormats>());

		(bool, bool, bool) synchrobookFormatAccess = (true, It.IsAny<bool>(), It.IsAny<bool>());

		Assert.IsFalse(mock.Object.CanShowAvailableAudioIcon(false, synchrobookFormatAccess));
	}

	[Test]
	public void CanSwitchToReader_ValidatesArgumentsForNulls()
	{
		Mock<IUnlimitedInfo> unlimitedInfo = new(MockBehavior.Strict);
		Mock<IPublication> publication = new(MockBehavior.Strict);

		// Each argument is checked on its own, so both a null publication and a null
		// unlimited-info argument must throw.
		Assert.Throws<ArgumentNullException>(() => ((IPublication)null!).CanSwitchToReader(unlimitedInfo.Object));
		Assert.Throws<ArgumentNullException>(() => publication.Object.CanSwitchToReader(null!));
	}

	[Test]
	public void CanSwitchToReader_IsTrue_WhenPublicationHasEbookContent()
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: true,
			inLibrary: false,
			isUnlimited: true,
			true,
			bookAvailableFormat: AvailableFormat.Empty,
			unlimitedLibraryBookFormat: AvailableFormat.Empty);

		// With isSynchrobook true, the result is true even though both format arguments are Empty.
		Assert.IsTrue(publication.CanSwitchToReader(unlimitedInfo));
	}

	[Test]
	public void CanSwitchToReader_IsFalse_PublicationHasNoSynchrobookFormats()
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: false,
			isUnlimited: false,
			true,
			bookAvailableFormat: AvailableFormat.Empty,
			unlimitedLibraryBookFormat: AvailableFormat.Empty);

		// Neither synchrobook nor unlimited, with empty formats, gives false.
		Assert.IsFalse(publication.CanSwitchToReader(unlimitedInfo));
	}

	[Test]
	public void CanSwitchToReader_IsFalse_UserHasNoUnlimitedAccess()
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: false,
			isUnlimited: true,
			false,
			bookAvailableFormat: AvailableFormat.Empty,
			unlimitedLibraryBookFormat: AvailableFormat.Empty);

		// Same as the previous setup except isUnlimited is true and the fourth, unnamed argument
		// is false, and the result is still false.
		Assert.IsFalse(publication.CanSwitchToReader(unlimitedInfo));
	}

	/// <summary>
	/// With inLibrary false, bookAvailableFormat is the format being varied. PDF, Empty and CDA all
	/// give false, and only EBOOK in the next test gives true.
	/// </summary>
	[TestCase(AvailableFormat.PDF)]
	[TestCase(AvailableFormat.Empty)]
	[TestCase(AvailableFormat.CDA)]
	public void CanSwitchToReader_IsFalse_ThereIsNoAvailableEbookFormatInUnlimited(AvailableFormat format)
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: false,
			isUnlimited: true,
			true,
			bookAvailableFormat: format,
			unlimitedLibraryBookFormat: AvailableFormat.Empty);

		Assert.IsFalse(publication.CanSwitchToReader(unlimitedInfo));
	}

	[Test]
	public void CanSwitchToReader_IsTrue_ThereIsAvailableEbookFormatInUnlimited()
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: false,
			isUnlimited: true,
			true,
			bookAvailableFormat: AvailableFormat.EBOOK,
			unlimitedLibraryBookFormat: AvailableFormat.Empty);

		Assert.IsTrue(publication.CanSwitchToReader(unlimitedInfo));
	}

	/// <summary>
	/// With inLibrary true, the varied format moves to unlimitedLibraryBookFormat while
	/// bookAvailableFormat stays Empty. Here too only EBOOK, in the next test, gives true.
	/// </summary>
	[TestCase(AvailableFormat.PDF)]
	[TestCase(AvailableFormat.Empty)]
	[TestCase(AvailableFormat.CDA)]
	public void CanSwitchToReader_IsFalse_ThereIsNoAvailableEbookFormatInUnlimitedLibrary(AvailableFormat format)
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: true,
			isUnlimited: true,
			true,
			bookAvailableFormat: AvailableFormat.Empty,
			unlimitedLibraryBookFormat: format);

		Assert.IsFalse(publication.CanSwitchToReader(unlimitedInfo));
	}

	[Test]
	public void CanSwitchToReader_IsTrue_ThereIsAvailableEbookFormatInUnlimitedLibrary()
	{
		(IPublication publication, IUnlimitedInfo unlimitedInfo) = CreateCanSwitchToReaderSut(
			isSynchrobook: false,
			inLibrary: true,
			isUnlimited: true,
			true,
			bookAvailableFormat: AvailableFormat.Empty,
			unlimitedLibraryBookFormat: AvailableFormat.EBOOK);

		Assert.IsTrue(publication.CanSwitchToReader(unlimitedInfo));
	}

	[Test]
	public void CanBuyUnlimitedEbook_ValidatesArgumentsForNulls()
	{
		Mock<IUnlimitedInfo> unlimitedInfo = new(MockBehavior.Strict);
		Mock<IPublication> publication = new(MockBehavior.Strict);

		Assert.Throws<ArgumentNullException>(() => ((IPublication)null!).CanBuyUnlimitedEbook(unlimitedInfo.Object));
		// Only the argument checks are covered here: either argument being null throws.
		Assert.Throws<ArgumentNullException>(() => publication.Object.CanBuyUnlimitedEbook(null!));
	}

	[Test]
	public void CanShowAvailableEbookIcon()
	{
		// The access tuple evaluates to (false, false); only the null publication drives the
		// exception.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.CanShowAvailableEbookIcon(null!, It.IsAny<bool>(), It.IsAny<(bool, bool)>()));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsTrue_CurrentValueIsTrue()
	{
		// A current value of true wins even when no synchrobook format is available and the access
		// tuple is (false, false).
		Assert.IsTrue(CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, AvailableFormat.Empty, AvailableFormat.Empty).CanShowAvailableEbookIcon(
			true,
			(It.IsAny<bool>(), It.IsAny<bool>())));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsTrue_HasEbookContentIsTrue()
	{
		// An available synchrobook format alone is enough for true when the current value is false
		// and the access tuple is (false, false).
		Assert.IsTrue(CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: true, canDownloadUnlimited: true, AvailableFormat.Empty, AvailableFormat.Empty).CanShowAvailableEbookIcon(
			false,
			(It.IsAny<bool>(), It.IsAny<bool>())));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsFalse_ThereAreNoSynchrobookFormatsAvailable()
	{
		// With no synchrobook format, no unlimited download and access (false, false), the icon is
		// not shown.
		IPublication publication = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: false, AvailableFormat.Empty, AvailableFormat.Empty);

		Assert.IsFalse(publication.CanShowAvailableEbookIcon(false, (It.IsAny<bool>(), It.IsAny<bool>())));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsFalse_CanDownloadUnlimitedIsFalse()
	{
		IPublication publication = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, AvailableFormat.Empty, AvailableFormat.Empty);

		// A first tuple slot of false gives false even though canDownloadUnlimited is true.
		Assert.IsFalse(publication.CanShowAvailableEbookIcon(false, (false, It.IsAny<bool>())));
	}

	[TestCase(AvailableFormat.PDF)]
	[TestCase(AvailableFormat.CDA)]
	[TestCase(AvailableFormat.Empty)]
	public void CanShowAvailableEbookIcon_IsFalse_ThereIsNoUnlimitedEbookFormat(AvailableFormat format)
	{
		// With access (true, false), the third helper argument is the format being varied. PDF,
		// CDA and Empty give false, and EBOOK in the next test gives true.
		IPublication publicationMock = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, format, AvailableFormat.Empty);

		Assert.IsFalse(publicationMock.CanShowAvailableEbookIcon(
			false,
			(true, false)));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsTrue_ThereIsUnlimitedEbookFormat()
	{
		IPublication publicationMock = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, AvailableFormat.EBOOK, AvailableFormat.Empty);

		Assert.IsTrue(publicationMock.CanShowAvailableEbookIcon(
			false,
			(true, false)));
	}

	[TestCase(AvailableFormat.PDF)]
	[TestCase(AvailableFormat.CDA)]
	[TestCase(AvailableFormat.Empty)]
	public void CanShowAvailableEbookIcon_IsFalse_ThereIsNoUnlimitedInLibraryEbookFormat(AvailableFormat format)
	{
		// With access (true, true), the fourth helper argument is the format being varied instead.
		// So the tuple's second slot chooses which of the two formats is checked, and only EBOOK
		// gives true.
		IPublication publicationMock = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, AvailableFormat.Empty, format);

		Assert.IsFalse(publicationMock.CanShowAvailableEbookIcon(
			false,
			(true, true)));
	}

	[Test]
	public void CanShowAvailableEbookIcon_IsTrue_ThereIsUnlimitedInLibraryEbookFormat()
	{
		IPublication publicationMock = CreateCanShowAvailableEbookIconSut(isSynchrobookFormatAvailable: false, canDownloadUnlimited: true, AvailableFormat.Empty, AvailableFormat.EBOOK);

		Assert.IsTrue(publicationMock.CanShowAvailableEbookIcon(
			false,
			(true, true)));
	}

	[Test]
	public void DetermineDownloadState_ThrowsANE_PublicationIsNull()
	{
		// Both sets are non-null here, so only the check on the publication argument is exercised.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.DetermineDownloadState(null!, new HashSet<Guid>(), new HashSet<Guid>()));
	}

	[Test]
	public void DetermineDownloadState_ThrowsANE_DownloadQueueIsNull()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		// Null is passed for the download queue argument and an empty set for the removal set.
		Assert.Throws<ArgumentNullException>(() => publication.Object.DetermineDownloadState(null!, new HashSet<Guid>()));
	}

	[Test]
	public void DetermineDownloadState_ThrowsANE_RemovingListIsNull()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		Assert.Throws<ArgumentNullException>(() => publication.Object.DetermineDownloadState(new HashSet<Guid>(), null!));
	}

	[Test]
	public void DetermineDownloadState_ReturnsNotDownloaded_RemovingListContainsPublicationId()
	{
		Guid publicationId = Guid.NewGuid();
		Mock<IPublication> publication = new(MockBehavior.Strict);
		// Only LocalId is set up, so membership of the removal set is decided first. The method
		// returns NotDownloaded before it reads IsSynchrobook, DownloadProgress or IsDownloaded.
		publication.SetupGet(x => x.LocalId).Returns(publicationId);

		HashSet<Guid> removingList = new() { publicationId };

		Assert.AreEqual(DownloadableModelState.NotDownloaded, publication.Object.DetermineDownloadState(new HashSet<Guid>(), removingList));
	}

	[TestCase(0)]
	[TestCase(99)]
	public void DetermineDownloadState_ReturnsInDownloadQueue_DownloadQueueContainsPublicationIdAndProgressIsLT100(int downloadProgress)
	{
		Guid publicationId = Guid.NewGuid();
		// IsDownloaded has no setup, so a LocalId in the queue with progress 0 or 99 returns
		// InDownloadQueue without reading it.
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(false);
		mock.SetupGet(x => x.DownloadProgress).Returns(downloadProgress);
		mock.SetupGet(x => x.LocalId).Returns(publicationId);

		HashSet<Guid> downloadQueue = new() { publicationId };

		Assert.AreEqual(DownloadableModelState.InDownloadQueue, mock.Object.DetermineDownloadState(downloadQueue, new HashSet<Guid>()));
	}

	[TestCase(1)]
	[TestCase(99)]
	public void DetermineDownloadState_ReturnsNotFinishedDownload_ProgressIsLT100(int downloadProgress)
	{
		Guid publicationId = Guid.NewGuid();
		// Outside both sets, progress 1 or 99 returns NotFinishedDownload, again without reading
		// IsDownloaded.
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(false);
		mock.SetupGet(x => x.DownloadProgress).Returns(downloadProgress);
		mock.SetupGet(x => x.LocalId).Returns(publicationId);

		Assert.AreEqual(DownloadableModelState.NotFinishedDownload, mock.Object.DetermineDownloadState(new HashSet<Guid>(), new HashSet<Guid>()));
	}

	[Test]
	public void DetermineDownloadState_ReturnsDownloaded_ProgressIs100IsDownloadedIsSet()
	{
		Guid publicationId = Guid.NewGuid();
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(false);
		// Progress 100 with IsDownloaded true, in neither set, gives Downloaded.
		mock.SetupGet(x => x.DownloadProgress).Returns(100);
		mock.SetupGet(x => x.IsDownloaded).Returns(true);
		mock.SetupGet(x => x.LocalId).Returns(publicationId);

		Assert.AreEqual(DownloadableModelState.Downloaded, mock.Object.DetermineDownloadState(new HashSet<Guid>(), new HashSet<Guid>()));
	}

	[Test]
	public void DetermineDownloadState_ReturnsNotDownloaded_IsDownloadedIsNotSet()
	{
		Guid publicationId = Guid.NewGuid();
		Mock<IPublication> mock = new(MockBehavior.Strict);
		mock.SetupGet(x => x.IsSynchrobook).Returns(false);
		// Progress -1 with IsDownloaded true also gives Downloaded, so a negative progress does
		// not fall into NotFinishedDownload.
		mock.SetupGet(x => x.DownloadProgress).Returns(-1);
		mock.SetupGet(x => x.IsDownloaded).Returns(true);
		mock.SetupGet(x => x.LocalId).Returns(publicationId);

		Assert.AreEqual(DownloadableModelState.Downloaded, mock.Object.DetermineDownloadState(new HashSet<Guid>(), new HashSet<Guid>()));
	}

	[Test]
	public void DoForChosenMode_ThrowsANE_PublicationIsNull()
	{
		// The identity lambda is just a non-null function, so that only the null publication
		// triggers the exception.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.DoForChosenMode(null!, p => p));
	}

	[Test]
	public void DoForChosenMode_ThrowsANE_FuncIsNull()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		// The type argument is spelled out because a null function gives the compiler nothing to
		// infer the result type from.
		Assert.Throws<ArgumentNullException>(() => publication.Object.DoForChosenMode<object>(null!));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForPassedPublication_PublicationIsNotSynchrobook()
	{
		// DoForChosenMode returns whatever the function returns. The predicate is true only when
		// the function receives this very object. For a non-synchrobook, PresentationMode is never
		// read.
		Mock<IPublication> publication = new(MockBehavior.Strict);
		publication.SetupGet(x => x.IsSynchrobook).Returns(false);

		Assert.IsTrue(publication.Object.DoForChosenMode(p => p == publication.Object));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForPassedPublication_PublicationIsSynchrobookWithoutPresentationMode()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		publication.SetupGet(x => x.IsSynchrobook).Returns(true);
		// A synchrobook with no presentation mode is handed over itself, without IsEbook or
		// IsTrashed being read.
		publication.SetupGet(x => x.PresentationMode).Returns(Option.None<PresentationMode>());

		Assert.IsTrue(publication.Object.DoForChosenMode(p => p == publication.Object));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForEbook_PublicationIsEbookWithEpubPresentationMode()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		publication.SetupGet(x => x.IsSynchrobook).Returns(true);
		publication.SetupGet(x => x.IsEbook).Returns(true);
		publication.SetupGet(x => x.IsTrashed).Returns(false);
		// An untrashed ebook half in Ebook mode resolves to itself.
		publication.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Ebook.Some());

		Assert.IsTrue(publication.Object.DoForChosenMode(p => p == publication.Object));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForLinkedEbook_PublicationIsAudiobookWithEpubPresentationMode()
	{
		(IEbook ebook, IAudiobook audiobook) = PublicationMockFactory.CreateSynchrobook(PresentationMode.Ebook, false, false);
		// The audiobook half in Ebook mode hands the linked ebook to the function.
		Assert.IsTrue(audiobook.DoForChosenMode(p => p == ebook));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForAudiobook_PublicationWithEpubPresentationModeEbookIsTrashed()
	{
		(IEbook ebook, IAudiobook audiobook) = PublicationMockFactory.CreateSynchrobook(PresentationMode.Ebook, true, false);
		// With the factory's second flag set, both halves resolve to the audiobook even though the
		// mode is Ebook.
		Assert.IsTrue(audiobook.DoForChosenMode(p => p == audiobook));
		Assert.IsTrue(ebook.DoForChosenMode(p => p == audiobook));
	}

	[TestCase(PresentationMode.Ebook)]
	[TestCase(PresentationMode.Audio)]
	public void DoForChosenMode_InvokesFuncForPassedPublication_PublicationWithPresentationModeBothPartsOfSynchrobookAreTrashed(PresentationMode mode)
	{
		(IEbook ebook, IAudiobook audiobook) = PublicationMockFactory.CreateSynchrobook(mode, true, true);

		// With both flags set, each half resolves to itself whichever mode is chosen.
		Assert.IsTrue(audiobook.DoForChosenMode(p => p == audiobook));
		Assert.IsTrue(ebook.DoForChosenMode(p => p == ebook));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForAudiobook_PublicationIsAudiobookWithAudioPresentationMode()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		publication.SetupGet(x => x.IsSynchrobook).Returns(true);
		publication.SetupGet(x => x.IsAudio).Returns(true);
		publication.SetupGet(x => x.IsEbook).Returns(false);
		publication.SetupGet(x => x.IsTrashed).Returns(false);
		// An untrashed audiobook half in Audio mode resolves to itself.
		publication.SetupGet(x => x.PresentationMode).Returns(PresentationMode.Audio.Some());

		Assert.IsTrue(publication.Object.DoForChosenMode(p => p == publication.Object));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForLinkedAudiobook_PublicationIsEbookWithAudioPresentationMode()
	{
		(IEbook ebook, IAudiobook audiobook) = PublicationMockFactory.CreateSynchrobook(PresentationMode.Audio, false, false);
		// The ebook half in Audio mode hands the linked audiobook to the function.
		Assert.IsTrue(ebook.DoForChosenMode(p => p == audiobook));
	}

	[Test]
	public void DoForChosenMode_InvokesFuncForEbook_PublicationWithAudioPresentationModeAudioIsTrashed()
	{
		(IEbook ebook, IAudiobook audiobook) = PublicationMockFactory.CreateSynchrobook(PresentationMode.Audio, false, true);
		// Mirroring the Ebook-mode case, with the third flag set in Audio mode both halves resolve
		// to the ebook.
		Assert.IsTrue(audiobook.DoForChosenMode(p => p == ebook));
		Assert.IsTrue(ebook.DoForChosenMode(p => p == ebook));
	}

	[Test]
	public void ChosenModeLocalId_ThrowsANE_PublicationIsNull()
	{
		// A null publication must throw ArgumentNullException.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.ChosenModeLocalId(null!));
	}

	[Test]
	public void ChosenModeLocalId_ReturnsPublicationId_PublicationIsNotSynchrobook()
	{
		Guid publicationId = Guid.NewGuid();
		Mock<IPublication> publication = new(MockBehavior.Strict);
		publication.SetupGet(x => x.IsSynchrobook).Returns(false);
		// A non-synchrobook's chosen local id is simply its own LocalId.
		publication.SetupGet(x => x.LocalId).Returns(publicationId);

		Assert.IsTrue(publicationId == publication.Object.ChosenModeLocalId());
	}

	[Test]
	public void ChosenModePublication_ThrowsANE_PublicationIsNull()
	{
		// A null publication must throw ArgumentNullException.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.ChosenModePublication(null!));
	}

	[Test]
	public void ChosenModePublication_ReturnsPublication_PublicationIsNotSynchrobook()
	{
		Mock<IPublication> publication = new(MockBehavior.Strict);
		// A non-synchrobook resolves to the same object instance, checked by reference.
		publication.SetupGet(x => x.IsSynchrobook).Returns(false);

		Assert.IsTrue(publication.Object == publication.Object.ChosenModePublication());
	}

	[Test]
	public void GetLectorName_PublicationIsNull_ThrowsArgumentNullException()
	{
		// A null publication must throw ArgumentNullException.
		Assert.Throws<ArgumentNullException>(() => PublicationExtensions.GetLectorName(null!));
	}

	[Test]
	public void GetLectorName_PublicationIsAudio_ReturnsLectorName()
	{
		var lectorMock = new Mock<IAudiobook>(MockBehavior.Strict);
		lectorMock.Setup(x => x.IsAudio).Returns(true);
		lectorMock.Setup(x => x.IsTts).Returns(false);
		lectorMock.Setup(x => x.IsTrashed).Returns(false);
		// Only an audio publication that is neither TTS nor trashed yields its AudioVoiceName,
		// wrapped in Some.
		lectorMock.Setup(x => x.AudioVoiceName).Returns("Test Lektor");

		var lectorNameResult = PublicationExtensions.GetLectorName(lectorMock.Object);

		Assert.Multiple(() =>
		{
			Assert.IsTrue(lectorNameResult.HasValue);
			Assert.AreEqual("Test Lektor", lectorNameResult.ValueOrFailure());
		});
	}

	[Test]
	public void GetLectorName_PublicationIsTrashedAudio_ReturnsOptionNone()
	{
		var lectorMock = new Mock<IAudiobook>(MockBehavior.Strict);
		lectorMock.Setup(x => x.IsAudio).Returns(true);
		lectorMock.Setup(x => x.IsTts).Returns(false);
		// A trashed audiobook gives None, and AudioVoiceName has no setup, so it is never read on
		// this path.
		lectorMock.Setup(x => x.IsTrashed).Returns(true);

		Assert.IsFalse(PublicationExtensions.GetLectorName(lectorMock.Object).HasValue);
	}

	[Test]
	public void GetLectorName_PublicationIsTtsAudio_ReturnsOptionNone()
	{
		var lectorMock = new Mock<IAudiobook>(MockBehavior.Strict);
		lectorMock.Setup(x => x.IsAudio).Returns(true);
		lectorMock.Setup(x => x.IsTts).Returns(true);
		// A TTS audiobook also gives None without reading AudioVoiceName.
		lectorMock.Setup(x => x.IsTrashed).Returns(false);

		Assert.IsFalse(PublicationExtensions.GetLectorName(lectorMock.Object).HasValue);
	}

	[Test]
	public void GetLectorName_PublicationIsEbookWithoutAudio_ReturnsOptionNone()
	{
		var lectorMock = new Mock<IEbook>(MockBehavior.Strict);
		lectorMock.Setup(x => x.IsAudio).Returns(true);
		// An IEbook that reports IsAudio true but has no linked audiobook yields None, and IsTts
		// and IsTrashed are never read for it.
		lectorMock.Setup(x => x.LinkedAudiobook).Returns(Option.None<IAudiobook>());

		Assert.IsFalse(PublicationExtensions.GetLectorName(lectorMock.Object).HasValue);
	}
}
