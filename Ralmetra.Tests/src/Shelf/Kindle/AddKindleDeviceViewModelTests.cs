/*
 * Tests for AddKindleDeviceViewModel: it rejects null device info, refuses to run AddDeviceCommand
 * before device info is set, and, once info is set, executing the command emits that same info on
 * ActivateDeviceRequestStream. Each test builds its own view model and runs the command with a
 * strict mock button.
 */
using System.Reactive.Linq;

using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Kindle;
using Ralmetra.Shelf.Kindle;
using Ralmetra.Shelf.Kindle.AddKindleDevice;

using Moq;

using NUnit.Framework;

namespace Ralmetra.Tests.Shelf.Kindle;

[TestFixture]
public class AddKindleDeviceViewModelTests
{
    [SetUp]
    public void SetUp()
    {
        // Uses the immediate schedule provider so that stream emissions are expected to arrive
        // before the next statement in the test runs.
        System.Reactive.Linq.ObservableExtensions.Init(ImmediateScheduleProvider.Instance, true);
    }

    [Test]
    public void SetKindleDeviceInfo_WhenGivenKindleDeviceInfoIsNull_ThrowsArgumentNullException()
    {
        var sut = new AddKindleDeviceViewModel();
        Assert.Throws<ArgumentNullException>(() => sut.SetKindleDeviceInfo(null!));
    }

    [Test]
    public void AddDeviceCommand_WhenKindleDeviceInfoIsNotSet_ThrowsInvalidOperationException()
    {
        var sut = new AddKindleDeviceViewModel();
        Assert.Throws<InvalidOperationException>(() => sut.AddDeviceCommand.Execute(CreateEmptyActionButtonInfo()));
    }

    [Test]
    public void AddDeviceCommand_WhenKindleDeviceInfoIsSet_ProvidesKindleDeviceInfoToActivateDeviceRequestStream()
    {
        var kindleDeviceInfo = new Mock<IKindleDeviceInfo>().Object;
        var sut              = new AddKindleDeviceViewModel();
        sut.SetKindleDeviceInfo(kindleDeviceInfo);
        // This starts as None and only the subscription callback turns it into Some. A None after
        // Execute therefore means the stream never emitted.
        var providedKindleDeviceInfo = Optional.Option.None<IKindleDeviceInfo>();

        using (sut.ActivateDeviceRequestStream.Take(1)
                   .Subscribe(item => providedKindleDeviceInfo = Optional.OptionExtensions.Some(item)))
        {
            sut.AddDeviceCommand.Execute(CreateEmptyActionButtonInfo());

            providedKindleDeviceInfo.Match(info => Assert.AreEqual(kindleDeviceInfo, info),
                () => Assert.Fail($"{providedKindleDeviceInfo} not set"));
        }
    }

    private static IActionButtonInfo CreateEmptyActionButtonInfo()
    {
        // Strict behaviour makes any call other than PublishClickedEvent throw. The command may
        // therefore touch nothing else on the button.
        var actionButtonInfo = new Mock<IActionButtonInfo>(MockBehavior.Strict);
        actionButtonInfo.Setup(x => x.PublishClickedEvent());
        return actionButtonInfo.Object;
    }
}
