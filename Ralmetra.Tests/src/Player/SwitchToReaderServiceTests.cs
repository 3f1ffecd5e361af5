/*
 * Tests how the switch-to-reader service decides what to do when the user asks to move from a
 * publication to its reader. Tests build the service with CreateSut, stub publication lookups and
 * unlimited-access answers on the shared Moq mocks, and then call DetermineSwitchAction with a
 * publication id. The returned Option holds either a result or an error string. The checks cover
 * the requested action, the publication and e-book ids, and the confirmation flag. The realm and
 * its fake config outlive each test body and are released in TearDown.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Tests.Player;

[TestFixture]
public partial class SwitchToReaderServiceTests
{
    /// <summary>
    /// Mocks shared by the tests and stubbed per test before DetermineSwitchAction runs. Only the
    /// realm factory's object is handed to the service's constructor.
    /// </summary>
    private Mock<IRealmFactory> _realmFactory;
    private Mock<IUnlimitedInfoRepository> _unlimitedInfoRepository;
    private Mock<IUnlimitedInfo> _unlimitedInfo;
    private Mock<IPublicationRepository> _publicationRepository;
    /// <summary>
    /// The same realm instance that ExecuteInRealm passes to a query delegate.
    /// </summary>
    private Realm _realm;
    private FakeRealmConfig _fakeRealmConfig;

    /// <summary>
    /// Realm instances hold native handles, so the realm is disposed before the fake config that
    /// backs it.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    [Test]
    public void VerifyThatSwitchToReaderServiceHasNullGuards()
    {
        // Reflection-based checks: every constructor and public method must throw on a null
        // reference argument.
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(Ralmetra.Player.SwitchToReaderService));
        NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(Ralmetra.Player.SwitchToReaderService));
    }

    /// <summary>
    /// With no publication found, the service still succeeds: it asks to close and echoes the
    /// requested id back.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_CloseAction_ThereIsNoPublication()
    {
        var svc = CreateSut();
        // A fresh Guid per test means the stubbed lookup matches only this id, so a lookup by any
        // other id gets Moq's default instead.
        var publicationId = Guid.NewGuid();

        _publicationRepository
            .Setup(x => x.GetPublicationById(publicationId))
            .Returns(Option.None<IPublication>());
        
        var switchAction = svc.DetermineSwitchAction(publicationId);

        // Option.Match runs the first lambda on a result and the second on an error string;
        // reaching the error branch fails the test.
        switchAction.Match(res =>
            {
                Assert.IsTrue(res.RequestedAction == Ralmetra.Player.SwitchToReaderResult.Action.Close);
                Assert.IsTrue(res.PublicationId == publicationId);
            }, 
            _ => Assert.Fail());
    }

    /// <summary>
    /// An unlimited title that is outside the library catalogue, with a user who has library-only
    /// access, must yield an error rather than any action.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_ReturnsError_PublicationIsInUnlimitedAndUserHasLibraryAccessOnly()
    {
        var svc = CreateSut();
        var publicationId = Guid.NewGuid();
        var publication = new Mock<IPublication>();
        publication.Setup(p => p.IsUnlimited).Returns(true);
        // IsLibraryUnlimited is optional; Some(false) states the title is not in the library
        // catalogue, which differs from having no value at all.
        publication.Setup(p => p.IsLibraryUnlimited).Returns(false.Some());
        // Library-only access is stated both through GetUnlimitedAccess and through IsLibrary, so
        // the test holds whichever of the two the service reads.
        _unlimitedInfo.Setup(x => x.GetUnlimitedAccess())
            .Returns(UnlimitedAccess.Library);
        _unlimitedInfo.Setup(x => x.IsLibrary)
            .Returns(true);
        _publicationRepository
            .Setup(x => x.GetPublicationById(publicationId))
            .Returns(Option.Some(publication.Object));
        
        var switchAction = svc.DetermineSwitchAction(publicationId);

        // The success branch fails the test; the error branch only needs a non-empty message.
        switchAction.Match(_ => Assert.Fail(), Assert.IsNotEmpty);
    }

    /// <summary>
    /// A non-unlimited publication that is itself an e-book opens directly in the reader.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_ReturnsOpenReader_PublicationIsEbook()
    {
        var svc = CreateSut();
        var publicationId = Guid.NewGuid();
        var publication = new Mock<IPublication>();
        // LocalId equals the requested id, so the PublicationId check passes whether the service
        // reports the requested id or the publication's LocalId.
        publication.Setup(x => x.LocalId).Returns(publicationId);
        publication.Setup(p => p.IsUnlimited).Returns(false);
        publication.Setup(p => p.IsEbook).Returns(true);
        _publicationRepository
            .Setup(x => x.GetPublicationById(publicationId))
            .Returns(Option.Some(publication.Object));

        var switchAction = svc.DetermineSwitchAction(publicationId);

        switchAction.Match(res =>
            {
            Assert.IsTrue(res.RequestedAction == Ralmetra.Player.SwitchToReaderResult.Action.Open);
            Assert.IsTrue(res.PublicationId == publicationId);
            }, 
            _ => Assert.Fail());
    }

    /// <summary>
    /// A linked e-book that is not trashed and already has content downloaded opens in the reader
    /// under the e-book's id, not the audiobook's.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_ReturnsOpenReader_PublicationHasLinkedEbook()
    {
        var svc = CreateSut();
        var ebookId = Guid.NewGuid();

        Mock<IEbook> ebook = new Mock<IEbook>();
        ebook.SetupGet(x => x.LocalId).Returns(ebookId);
        ebook.Setup(p => p.IsTrashed).Returns(false);
        ebook.Setup(p => p.HasEbookContentDownloaded).Returns(true);

        // SetupAudiobook links the mocked e-book to an audiobook and returns the audiobook's id,
        // not the e-book's.
        var publicationId = SetupAudiobook(ebook);
        // Unlimited reading is allowed, so access rules do not stop the switch to the linked
        // e-book.
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);

        var switchAction = svc.DetermineSwitchAction(publicationId);

        switchAction.Match(res =>
            {
                Assert.IsTrue(res.RequestedAction == Ralmetra.Player.SwitchToReaderResult.Action.Open);
                Assert.IsTrue(res.PublicationId == ebookId);
            }, 
            _ => Assert.Fail());
    }
    
    /// <summary>
    /// A trashed linked e-book leads to a restore request that carries both ids and asks the user
    /// to confirm first.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_RestoreFromTrash_PublicationHasLinkedEbook()
    {
        var svc = CreateSut();
        var ebookId = Guid.NewGuid();

        Mock<IEbook> ebook = new Mock<IEbook>();
        ebook.SetupGet(x => x.LocalId).Returns(ebookId);
        // HasEbookContentDownloaded is left unstubbed, so a loose Moq mock reports false for it;
        // the trashed state alone must drive the restore action.
        ebook.Setup(p => p.IsTrashed).Returns(true);

        var publicationId = SetupAudiobook(ebook);

        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);

        var switchAction = svc.DetermineSwitchAction(publicationId);

        switchAction.Match(res =>
            {
                Assert.IsTrue(res.RequestedAction == Ralmetra.Player.SwitchToReaderResult.Action.RestoreFromTrash);
                // ValueOrFailure throws when EbookId is None, so a missing e-book id also fails
                // the test.
                Assert.IsTrue(res.EbookId.ValueOrFailure() == ebookId);
                Assert.IsTrue(res.PublicationId == publicationId);
                Assert.IsTrue(res.RequireConfirmation);
            },
            _ => Assert.Fail());
    }

    /// <summary>
    /// A linked e-book that is neither trashed nor downloaded gives a download action, reported
    /// under the audiobook's id rather than the e-book's.
    /// </summary>
    [Test]
    public void DetermineSwitchAction_DownloadInReader_PublicationHasLinkedEbook()
    {
        var svc = CreateSut();
        var ebookId = Guid.NewGuid();

        Mock<IEbook> ebook = new Mock<IEbook>();
        ebook.SetupGet(x => x.LocalId).Returns(ebookId);
        ebook.Setup(p => p.IsTrashed).Returns(false);
        ebook.Setup(p => p.HasEbookContentDownloaded).Returns(false);

        var publicationId = SetupAudiobook(ebook);
        _unlimitedInfo.Setup(x => x.CanReadUnlimited()).Returns(true);

        var switchAction = svc.DetermineSwitchAction(publicationId);

        switchAction.Match(res =>
            {
                Assert.IsTrue(res.RequestedAction == Ralmetra.Player.SwitchToReaderResult.Action.Download);
                Assert.IsTrue(res.PublicationId == publicationId);
            }, 
            _ => Assert.Fail());
    }

    /// <summary>
    /// Builds the service from the realm factory mock alone. Tests call this after creating ids,
    /// and stubs may be added after the service exists because Moq reads them at call time.
    /// </summary>
    private Ralmetra.Player.SwitchToReaderService CreateSut()
    {
        return new Ralmetra.Player.SwitchToReaderService(_realmFactory.Object);
    }

    /// <summary>
    /// Runs a query against the test realm directly, without going through the factory.
    /// </summary>
    private Option<Ralmetra.Player.SwitchToReaderResult, string> ExecuteInRealm(
        Func<Realm, Option<Ralmetra.Player.SwitchToReaderResult, string>> action)
    {
        // Hands the test realm straight to the delegate and returns its Option unchanged, with no
        // transaction or factory in between.
        return action(_realm);
    }
}
