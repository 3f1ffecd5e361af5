using Optional;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.Domain.Samples;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Realms;

namespace Ralmetra.Tests.Parts.Domain;

[TestFixture]
public class LogoutWorkflowTests
{
    [Test]
    public void LogoutClearsTheSignedInUsersPublicationsAndAccount()
    {
        var config = new RealmConfiguration(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.realm"));
        AccountSettings.DefaultCountry = Country.Poland;
        IoCContainer.ConfigureContainer(new DryIocAdapter());
        MobileDbModuleConfiguration.ConfigureContainer(IoCContainer.Instance);
        var realms = RealmFactory.Create(Mock.Of<IRealmConfig>(c => c.RealmConfiguration == config));
        IoCContainer.Instance.RegisterConstant<IRealmFactory>(realms);
        var content = new Mock<IPublicationContentService>();
        IoCContainer.Instance.RegisterConstant(content.Object);
        IoCContainer.Instance.RegisterConstant(Mock.Of<ISampleRemoveWorkflow>());
        IoCContainer.Instance.RegisterConstant(Mock.Of<IAppInfoStorage>());
        IoCContainer.Instance.RegisterConstant(Mock.Of<IPublicationFileService>());
        var platform = Mock.Of<IPlatformInfo>(p => p.DocumentsDir == Path.GetTempPath());
        IoCContainer.Instance.RegisterConstant(platform);
        ConfigIniter.InitConfig(realms, platform);
        realms.WithRealm(realm =>
        {
            realms.GetRealmRepository<ISettingsRepository>(realm).AppConfig.SaveSignUpConfig("reader", "token", 7, Ralmetra.Core.Comm.Domain.PLAY, Option.None<string>());
            realms.GetRealmRepository<IPublicationWriteRepository>(realm).CreatePublication("Dune");
        });

        new LogoutWorkflow(IoCContainer.Instance).Logout();

        content.Verify(c => c.Delete(It.Is<IPublication>(p => p.Title == "Dune")), Times.Once);
        realms.WithRealm(realm =>
        {
            Assert.That(realms.GetRealmRepository<IPublicationRepository>(realm).GetAllPublications(), Is.Empty);
            Assert.That(realms.GetRealmRepository<ISettingsRepository>(realm).AppConfig.IsUserLoggedIn, Is.False);
        });
        Realm.DeleteRealm(config);
    }
}
