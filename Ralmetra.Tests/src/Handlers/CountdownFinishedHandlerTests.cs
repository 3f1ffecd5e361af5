/*
 * Checks that publishing the CountdownFinished event makes the handler call StopAndClearPosition
 * on the playback service exactly once. The fixture constructor runs once and wires one mock
 * service into a DryIoc container that every test shares. SetUp builds a new handler from that
 * container for each test. TearDown resets the mock and disposes the handler, so no subscription
 * or recorded call carries into the next test.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Events.Player.SleepModeEvents;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Player;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class CountdownFinishedHandlerTests
{
    public CountdownFinishedHandlerTests()
    {
        _schedule.Init(true);
        _playbackService = new Mock<IRalmetraPlaybackService>();
        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterType<IRalmetraPlaybackService>(() => _playbackService.Object);
    }

    [SetUp]
    public void SetUp()
    {
        // Reset in TearDown drops the property setup along with the recorded calls, so it is
        // applied again before each handler is built.
        _playbackService.SetupAllProperties();
        _handler = new CountdownFinishedHandler(_container);
    }

    [TearDown]
    public void TearDown()
    {
        _playbackService.Reset();
        _handler.Dispose();
    }

    [Test]
    public void Service_Should_Call_StopAndClearPosition_When_CountdownFinished_Has_Occurred()
    {
        // arrange
        _ = _playbackService.Setup(x => x.StopAndClearPosition());

        // act
        CountdownFinished.Publish();

        // assert
        _playbackService.Verify(x => x.StopAndClearPosition(), Times.Once);
    }

    private readonly Mock<IRalmetraPlaybackService> _playbackService;
    private readonly IContainer _container;
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
    private IHandleEvent<CountdownFinished> _handler;
}
