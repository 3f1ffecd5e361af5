using Optional;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Download;

namespace Ralmetra.Tests.Parts.App;

public class NetworkDownloadPermissionTests
{
    [Test]
    public void OnTheMobileNetwork_ABookWaitsForWifi_UntilTheUserAllowsIt_ThenBothPartsOfItsSynchrobookMayDownload()
    {
        var book = Guid.NewGuid();
        var audiobook = Guid.NewGuid();
        var container = new DryIocAdapter();
        container.RegisterConstant(Mock.Of<IConnectivity>(c => c.IsConnected && c.IsGsmConnection()));
        container.RegisterConstant<IGsmPermissionService>(new GsmPermissionService());
        var realms = new Mock<IRealmFactory>();
        realms.Setup(r => r.GetById<IPublication, Option<Guid>>(book, It.IsAny<Func<IPublication, Option<Guid>>>())).Returns(Option.Some(Option.Some(audiobook)));
        container.RegisterConstant(realms.Object);
        var dialogs = new Mock<INativeDialogService>();
        dialogs.Setup(d => d.AskQuestion(It.IsAny<IMessageDialogModel>(), It.IsAny<Action>(), It.IsAny<Action>()))
            .Callback((IMessageDialogModel _, Action allow, Action _) => allow());
        container.RegisterConstant(dialogs.Object);
        var handler = NetworkDownloadPermissionHandler.Create(container);

        Assert.AreEqual(NetworkPermissionState.RestrictedToWifi, handler.CheckNetworkPermission(book));
        var answers = new List<NetworkPermissionState>();
        handler.AskForPermissionToDownloadOnCurrentNetwork(book, "Lalka", true).Subscribe(answers.Add);

        CollectionAssert.AreEqual(new[] { NetworkPermissionState.Allowed }, answers);
        Assert.AreEqual(NetworkPermissionState.Allowed, handler.CheckNetworkPermission(book));
        Assert.AreEqual(NetworkPermissionState.Allowed, handler.CheckNetworkPermission(audiobook));
    }
}
