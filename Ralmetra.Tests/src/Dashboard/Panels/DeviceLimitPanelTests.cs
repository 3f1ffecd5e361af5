/*
 * Unit tests for a dashboard panel that reports a device-count error. Each test builds the panel
 * directly from an error and an action, then drives it through its Command and its CommandRequest
 * stream. SetUp installs a fresh DryIoc-backed container holding mocked log and device managers.
 * No container is passed to the panel, so it has to reach the device manager mock through the
 * container configured there. The recycle tests give the mock an IsRecycling subject before
 * executing the command, then push true and false through it to check when InProgress clears and
 * when the panel stops listening.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Moq;
using NUnit.Framework;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Tests.Dashboard.Panels;

[TestFixture]
public class DeviceLimitPanelTests
{
    /// <summary>
    /// Immediate scheduling keeps the ObserveOn and SubscribeOn steps below from handing work to
    /// another scheduler.
    /// </summary>
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    /// <summary>
    /// This is created once per fixture instance and shared by every test; SetUp only re-applies
    /// SetupAllProperties to it.
    /// </summary>
    private readonly Mock<ILogService> _logService = new();
    private IContainer _container = null!;
    private Mock<IDeviceManager> _deviceManager = null!;

    [SetUp]
    public void SetUp()
    {
        // A new device manager mock for each test keeps IsRecycling setups and VerifyGet counts
        // from leaking between tests.
        _deviceManager = new Mock<IDeviceManager>().SetupAllProperties();
        _logService.SetupAllProperties();

        _container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);

        _container.RegisterConstant(_logService.Object);
        _container.RegisterConstant(_deviceManager.Object);
    }

    [Test]
    public void DeviceLimitPanel_Initializes_Priority_And_Kind()
    {
        // With UnlimitedError.None the panel still reports the DataToSync kind and priority.
        var sut = new DeviceLimitPanel(UnlimitedError.None, PanelAction.ManageDevices);

        Assert.AreEqual(PanelKind.DataToSync, sut.Kind);
        Assert.AreEqual(PanelPriority.DataToSync, sut.Priority);
    }

    [Test]
    public void DeviceLimitPanel_CanShow_Returns_True_When_Error_Is_DeviceCount()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.ManageDevices);

        Assert.IsTrue(sut.CanShow());

        // Same action but no error: the panel is expected not to show, so in these two cases
        // visibility follows the error alone.
        sut = new DeviceLimitPanel(UnlimitedError.None, PanelAction.ManageDevices);

        Assert.IsFalse(sut.CanShow());
    }

    [Test]
    public void DeviceLimitPanel_Command_Publish_PanelAction_On_CommandRequest_Stream()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.ManageDevices);

        // Take(1) ends the subscription after the first published action, so only the action from
        // this Execute is checked.
        sut.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction =>
            {
                Assert.AreEqual(PanelAction.ManageDevices, panelAction);
            });

        sut.Command.Execute(null);
    }

    [Test]
    public void DeviceLimitPanel_Subscribe_To_DeviceManager_IsRecycling_Stream_When_Action_Is_RecycleDevice()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.RecycleDevice);

        sut.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction =>
            {
                Assert.AreEqual(PanelAction.RecycleDevice, panelAction);
            });

        var isRecyclingStream = new Subject<bool>();
        // This is set up before Execute because, with the RecycleDevice action, the command reads
        // IsRecycling, as the VerifyGet below confirms.
        _deviceManager.SetupGet(x => x.IsRecycling).Returns(isRecyclingStream.AsObservable());

        sut.Command.Execute(null);

        _deviceManager.VerifyGet(x => x.IsRecycling);
    }

    [Test]
    public void DeviceLimitPanel_Updates_InProgress_When_DeviceManager_IsRecycling()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.RecycleDevice);

        sut.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction =>
            {
                Assert.AreEqual(PanelAction.RecycleDevice, panelAction);
            });

        var isRecyclingStream = new Subject<bool>();
        _deviceManager.SetupGet(x => x.IsRecycling).Returns(isRecyclingStream.AsObservable());

        sut.Command.Execute(null);

        // InProgress is expected to be true as soon as the recycle command runs, before the device
        // manager has reported anything.
        Assert.IsTrue(sut.InProgress);

        // After one true-then-false cycle from the device manager, InProgress is expected to be
        // back at false.
        isRecyclingStream.OnNext(true);
        isRecyclingStream.OnNext(false);

        Assert.IsFalse(sut.InProgress);
    }

    [Test]
    public void DeviceLimitPanel_Release_DeviceManager_Subscription_After_Recycling()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.RecycleDevice);

        sut.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction =>
            {
                Assert.AreEqual(PanelAction.RecycleDevice, panelAction);
            });

        var isRecyclingStream = new Subject<bool>();
        _deviceManager.SetupGet(x => x.IsRecycling).Returns(isRecyclingStream.AsObservable());

        sut.Command.Execute(null);

        Assert.IsTrue(sut.InProgress);

        isRecyclingStream.OnNext(true);
        isRecyclingStream.OnNext(false);

        Assert.IsFalse(sut.InProgress);

        // InProgress is raised by hand to see whether the panel still listens; if a second cycle
        // leaves it true, the subscription ended with the first cycle.
        sut.InProgress = true;

        isRecyclingStream.OnNext(true);
        isRecyclingStream.OnNext(false);

        Assert.IsTrue(sut.InProgress);
    }

    [Test]
    public void DeviceLimitPanel_Do_Not_Subscribe_To_DeviceManager_When_InProgress_Is_True()
    {
        var sut = new DeviceLimitPanel(UnlimitedError.DeviceCountError, PanelAction.RecycleDevice);
        // InProgress is preset before Execute, so the command finds a recycle already running and
        // is expected not to subscribe; the cycle pushed below then leaves InProgress untouched.
        sut.InProgress = true;

        sut.CommandRequest
            .Take(1)
            .ObserveOn(_schedule.Immediate)
            .SubscribeOn(_schedule.Immediate)
            .Subscribe(panelAction =>
            {
                Assert.AreEqual(PanelAction.RecycleDevice, panelAction);
            });

        var isRecyclingStream = new Subject<bool>();
        _deviceManager.SetupGet(x => x.IsRecycling).Returns(isRecyclingStream.AsObservable());

        sut.Command.Execute(null);

        Assert.IsTrue(sut.InProgress);

        isRecyclingStream.OnNext(true);
        isRecyclingStream.OnNext(false);

        Assert.IsTrue(sut.InProgress);
    }
}
