/*
 * Before each test, initialises the schedule provider, then creates a fresh DryIoc container,
 * configures it as the IoC container and registers a mocked crash reporting client, dialog service
 * and platform info. Registration uses factory lambdas, which read the mock fields each time a
 * factory runs, so a resolve returns whatever mock the field holds at that moment rather than a
 * copy taken here.
 */
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Crashlytics;
using Ralmetra.Dialogs;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class UserLoggedOutHandlerTests
{
    private readonly IScheduleProvider _schedule = Core.Utils.Client.ImmediateScheduleProvider.Instance;
    private IContainer _container = null!;
    private Mock<ICrashlyticsClient> _crashlyticsClient = null!;
    private Mock<IDialogService> _dialogService = null!;
    private Mock<IPlatformInfo> _platformInfo = null!;

    [SetUp]
    public void Setup()
    {
        _schedule.Init();
        _crashlyticsClient = new Mock<ICrashlyticsClient>();
        _dialogService = new Mock<IDialogService>();
        _platformInfo = new Mock<IPlatformInfo>();

        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);

        _container.RegisterType(() => _crashlyticsClient.Object);
        _container.RegisterType(() => _dialogService.Object);
        _container.RegisterType(() => _platformInfo.Object);
    }
}
