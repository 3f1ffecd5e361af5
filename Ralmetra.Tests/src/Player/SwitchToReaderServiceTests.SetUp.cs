using System;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Tests.Utils;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;
using Optional;
using Realms;

namespace Ralmetra.Tests.Player;

public partial class SwitchToReaderServiceTests
{
    /// <summary>
    /// The service runs on the test realm, whose repositories are the mocks.
    /// </summary>
    [SetUp]
    public void SetUp()
    {
        _fakeRealmConfig = new FakeRealmConfig();
        _realm = Realm.GetInstance(_fakeRealmConfig.RealmConfiguration);
        _unlimitedInfo = new Mock<IUnlimitedInfo>();
        _unlimitedInfoRepository = new Mock<IUnlimitedInfoRepository>();
        _unlimitedInfoRepository.Setup(x => x.GetCurrent()).Returns(_unlimitedInfo.Object);
        _publicationRepository = new Mock<IPublicationRepository>();
        _realmFactory = new Mock<IRealmFactory>();
        _realmFactory.Setup(x => x.WithRealm(It.IsAny<Func<Realm, Option<SwitchToReaderResult, string>>>()))
            .Returns<Func<Realm, Option<SwitchToReaderResult, string>>>(ExecuteInRealm);
        _realmFactory.Setup(x => x.GetRealmRepository<IPublicationRepository>(_realm)).Returns(_publicationRepository.Object);
        _realmFactory.Setup(x => x.GetRealmRepository<IUnlimitedInfoRepository>(_realm)).Returns(_unlimitedInfoRepository.Object);
    }

    /// <summary>
    /// An audiobook linked to the given ebook, stored under a new id, which is returned.
    /// </summary>
    private Guid SetupAudiobook(Mock<IEbook> ebook)
    {
        var audiobook = new Mock<IAudiobook>();
        audiobook.SetupGet(x => x.LocalId).Returns(Guid.NewGuid());
        audiobook.SetupGet(x => x.IsAudio).Returns(true);
        audiobook.SetupGet(x => x.LinkedEbook).Returns(ebook.Object.Some());
        _publicationRepository.Setup(x => x.GetPublicationById(audiobook.Object.LocalId)).Returns(audiobook.Object.Some<IPublication>());
        return audiobook.Object.LocalId;
    }
}
