using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Optional;
using Prism.Navigation;
using Ralmetra.Controls;
using Ralmetra.Dialogs;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Settings;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Mobile.Platform;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.PickDirectory;
using Ralmetra.Shelf.Kindle.SerialNumber;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The Kindle wizard's pages and the Kindle cover download, in the app as KindlePairingTests starts
/// it (the Android head, the book service stand-in, a temporary folder as the Kindle).
/// </summary>
public class KindlePagesTests
{
    private const string SerialNumber = "G000K91234567890";

    private readonly KindlePairingTests _app = new();

    [SetUp]
    public void SetUp() => _app.SetUp();

    /// <summary>
    /// The Kindle database outlives the app's process here: what a test paired or stored goes.
    /// </summary>
    [TearDown]
    public void TearDown()
    {
        IoCContainer.Instance.Resolve<IKindleRealmFactory>().WithRealm(realm => realm.Write(() =>
        {
            realm.RemoveAll<KindlePublication>();
            realm.RemoveAll<Ralmetra.Kindle.Db.Settings.Models.KindleConfig>();
        }));
        _app.TearDown();
    }

    private static void Tap(Element page, string name)
    {
        var button = page.FindByName<SimpleButton>(name);
        button.Command.Execute(button.CommandParameter);
    }

    [Test]
    public void SerialNumberTypedIntoTheWizardsPage_PairsTheKindle_AndTheWizardCloses()
    {
        // The head's dialogs (DroidContainerIniter registers them).
        IoCContainer.Instance.RegisterConstant<IRalmetraDialogService>(Ralmetra.Droid.Dialogs.DroidDialogService.Instance);
        // The Kindle connections of this app (Ralmetra.Kindle.Sync keeps its factory once per process, bound to the
        // first container that asks for it).
        var container = IoCContainer.Instance;
        container.RegisterType<Ralmetra.Kindle.Sync.Connection.IKindleConnectionFactory>(() => new Ralmetra.Kindle.Sync.Connection.KindleConnectionFactory(container));
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings((IAppConfig config) =>
            config.SaveSignUpConfig("jan", "secret", 7, Core.Comm.Domain.PLAY, Option.None<string>()));

        IoCContainer.Instance.Resolve<IRalmetraDialogService>().ShowConfigureKindle(new NavigationParameters()).Subscribe();
        var wizard = (ConfigureKindleView)MopupService.Instance.PopupStack.Single();
        var steps = (ParallaxView)wizard.FindByName("Steps");
        Assert.IsInstanceOf<ActionButtonInfo>(((Ralmetra.Shelf.Kindle.AddKindleDevice.AddKindleDeviceView)steps.Children[(int)KindleSubMenuKind.AddDevice])
            .FindByName<SimpleButton>("AddDeviceButton").CommandParameter);
        Tap((PickDirectoryView)steps.Children[(int)KindleSubMenuKind.PickDirectory], "PickButton");
        var serialNumberStep = (SerialNumberView)steps.Children[(int)KindleSubMenuKind.SerialNumber];
        Assert.IsTrue(serialNumberStep.IsVisible);
        var information = (SerialNumberInformationView)((ParallaxView)serialNumberStep.Content).Children[0];
        information.FindByName<Entry>("SerialNumberEntry").Text = SerialNumber;
        Tap(information, "NextButton");

        var settings = IoCContainer.Instance.Resolve<IKindleSettingsReader>();
        Assert.AreEqual(SerialNumber, settings.GetSettings(config => config.SerialNumber).ValueOr(string.Empty));
        Assert.IsTrue(settings.GetSettings(config => config.DeviceId).Exists(id => id > 0));
        Assert.IsEmpty(MopupService.Instance.PopupStack);
    }

    [Test]
    public void KindleShelfInformation_OpensAsAPopup_AndItsCloseButtonClosesIt()
    {
        IoCContainer.Instance.RegisterConstant<IRalmetraDialogService>(Ralmetra.Droid.Dialogs.DroidDialogService.Instance);
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();

        IoCContainer.Instance.Resolve<IRalmetraDialogService>().ShowKindleShelfInformation().Subscribe();
        var information = (Ralmetra.Shelf.KindleInformation.KindleShelfInformationView)MopupService.Instance.PopupStack.Single();
        ((Ralmetra.Shelf.KindleInformation.IKindleShelfInformationViewModel)information.BindingContext).CloseCommand.Execute(null);

        Assert.IsEmpty(MopupService.Instance.PopupStack);
    }

    [Test]
    public async Task CoverOfAKindleBook_IsDownloadedIntoItsCoverFile()
    {
        // The head's cover converter and HTTP handlers (DroidContainerIniter registers them).
        IoCContainer.Instance.RegisterConstant<IKindleCoverConverter>(new Ralmetra.Droid.DroidCoverConverter());
        IoCContainer.Instance.RegisterConstant<Ralmetra.Kindle.Common.IKindleHttpHandlerFactory>(new Ralmetra.Droid.Native.DroidHttpHandlerFactory());
        // This app's own file service (Ralmetra.Kindle.Db keeps its one once per process, with the first app's folder).
        IoCContainer.Instance.RegisterConstant<IKindlePublicationFileService>(new KindlePublicationFileService());
        IoCContainer.Instance.Resolve<IAppIniter>().PreInit().Wait();
        using var web = new LocalHttpServer(_ => (200, "cover image"));
        var realmFactory = IoCContainer.Instance.Resolve<IKindleRealmFactory>();
        var publication = new KindlePublication { RemoteId = 4711, Title = "Lalka", FileName = "4711", CoverUrlValue = web.BaseUrl + "covers/4711.jpg" };
        realmFactory.WithRealm(realm => realm.Write(() => realm.Add(publication)));
        var files = IoCContainer.Instance.Resolve<IKindlePublicationFileService>();
        var cover = realmFactory.WithRealm(realm => files.GetCoverAbsolutePath(publication));

        realmFactory.WithRealm(realm => IoCContainer.Instance.Resolve<IKindleCoverDownloadService>().EnqueueMiniature(publication));

        for (var i = 0; i < 1200 && !(File.Exists(cover) && !File.Exists(cover + ".part")); i++)
        {
            await Task.Delay(50);
        }

        Assert.AreEqual("cover image", File.ReadAllText(cover));
        Assert.AreEqual("/covers/4711.jpg", web.Requests.Single().Path);
    }
}
