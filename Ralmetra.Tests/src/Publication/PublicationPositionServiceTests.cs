/*
 * Opens a realm on a fake configuration before each test, disposes it afterwards and checks that
 * the position service guards against null arguments. CreateSut builds the service from the audio
 * content service mock and the realm factory mock. WithRealm passes the test's realm to a
 * callback.
 */
using System.Reactive;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Player;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Tests.Utils;
using NUnit.Framework;
using Moq;
using Moq.Protected;
using Realms;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Publication;

[TestFixture]
public class PublicationPositionServiceTests
{
    private Mock<IRealmFactory> _realmFactory  = null!;
    private Mock<IAudioContentService> _audioContentService = null!;
    private Mock<IPublicationRepository> _publicationRepository = null!;
    /// <summary>
    /// Created in SetUp and released in TearDown.
    /// </summary>
    private Realms.Realm _realm = null!;
    private FakeRealmConfig _fakeRealmConfig = null!;

    [SetUp]
    public void SetUp()
    {
        _fakeRealmConfig = new FakeRealmConfig();
        // A new realm for each test, opened on the fake configuration created just above.
        _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
    }

    [TearDown]
    public void TearDown()
    {
        // The realm is disposed before the fake configuration it was opened from.
        _realm.Dispose();
        _fakeRealmConfig.Dispose();
    }

    /// <summary>
    /// Asks the helper to check null guards on every constructor and then on every public method of
    /// the service.
    /// </summary>
    [Test]
    public void VerifyThatPublicationPositionServiceHasNullGuards()
    {
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(Ralmetra.Publication.PublicationPositionService));
        NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(Ralmetra.Publication.PublicationPositionService));
    }

    /// <summary>
    /// Passes the audio content service mock and the realm factory mock in the order the
    /// constructor takes them.
    /// </summary>
    private Ralmetra.Publication.PublicationPositionService CreateSut()
    {
        return new Ralmetra.Publication.PublicationPositionService(_audioContentService.Object, _realmFactory.Object);
    }

    /// <summary>
    /// Runs the callback on the realm opened in SetUp, so it is valid only between SetUp and
    /// TearDown.
    /// </summary>
    private void WithRealm(Action<Realms.Realm> action)
    {
        action(_realm);
    }
}
