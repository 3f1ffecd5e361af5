/*
 * Tests the analytics events that ViewerOrientationHandler is expected to emit when the viewer's
 * orientation changes. Each test subscribes to LogEvent on EventsHub, filters for one event type
 * and captures it. It then sets IsTablet on the mocked platform info, builds the handler over the
 * container and publishes ViewerOrientationHasChanged. Finally it checks the event name and the
 * device_idiom and orientation parameters. The rotation tests move virtual time forward on a
 * private schedule provider whose TaskPool is a TestScheduler, so delays elapse without real
 * waiting.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.Viewer;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Events.AnalyticsEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.UI;
using Microsoft.Reactive.Testing;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class ViewerOrientationHandlerTests
{
    private Mock<IPlatformInfo> _platformInfo = null!;
    private IContainer _container = null!;

    [SetUp]
    public void SetUp()
    {
        _platformInfo = new Mock<IPlatformInfo>();
        _container = new DryIocAdapter();

        // The mocked platform info is registered before ConfigureContainer, and each test sets
        // IsTablet on this same mock before building the handler.
        _container.RegisterConstant(_platformInfo.Object);

        IoCContainer.ConfigureContainer(_container);
    }

    [Test]
    public void Constructor_ContainerIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => new ViewerOrientationHandler(null!));
    }

    [TestCase(false, ViewportOrientation.Portrait)]
    [TestCase(false, ViewportOrientation.Landscape)]
    [TestCase(true, ViewportOrientation.Portrait)]
    [TestCase(true, ViewportOrientation.Landscape)]
    public void Constructor_ViewerUiAllocatedEventsIsPublished_AnalyticsInitEventIsSend(bool isTablet,
        ViewportOrientation orientation)
    {
        // The immediate provider is initialised here, while the rotation tests instead initialise
        // their own provider with a virtual-time TaskPool.
        _immediateScheduler.Init();

        ViewerInitialOrientation? publishedEvent = null;
        var analyticsEventSubscription = new SerialDisposable();
        // ObserveOn and SubscribeOn use the immediate scheduler, so the callback runs inside
        // Publish and publishedEvent is set before the asserts read it.
        analyticsEventSubscription.Disposable = EventsHub.EventsStream<LogEvent>()
            .ObserveOn(_immediateScheduler.Immediate)
            .SubscribeOn(_immediateScheduler.Immediate)
            .Where(x => x is ViewerInitialOrientation)
            .Subscribe(ev => publishedEvent = (ViewerInitialOrientation)ev);

        _platformInfo.Setup(x => x.IsTablet).Returns(isTablet);

        using var uut = new ViewerOrientationHandler(_container);

        // Act
        ViewerEvents.ViewerOrientationHasChanged.Publish(orientation, true);

        // No time is advanced, so the initial-orientation event, published with the true flag, is
        // expected synchronously. device_idiom maps IsTablet true to tablet and false to
        // smartphone, and orientation maps Portrait to portrait and every other value to
        // landscape.
        Assert.Multiple(() =>
        {
            // Assert
            Assert.IsNotNull(publishedEvent);
            Assert.AreEqual("viewer_initial_orientation", publishedEvent!.Name);
            Assert.AreEqual(isTablet ? "tablet" : "smartphone",
                publishedEvent.Parameters["device_idiom"]);
            Assert.AreEqual(orientation == ViewportOrientation.Portrait ? "portrait" : "landscape",
                publishedEvent.Parameters["orientation"]);
        });

        analyticsEventSubscription.Dispose();
    }

    [TestCase(false, ViewportOrientation.Portrait)]
    [TestCase(false, ViewportOrientation.Landscape)]
    [TestCase(true, ViewportOrientation.Portrait)]
    [TestCase(true, ViewportOrientation.Landscape)]
    public void Constructor_RotationInViewer_AnalyticsRotationEventIsSend(bool isTablet,
        ViewportOrientation orientation)
    {
        // Instance builds a new provider on every access, so this test's virtual clock starts at
        // zero and is not shared with other tests.
        var schedule = (ViewerOrientationScheduleProvider)ViewerOrientationScheduleProvider.Instance;
        schedule.Init();

        ViewerOrientationChanged? publishedEvent = null;
        var analyticsEventSubscription = new SerialDisposable();
        analyticsEventSubscription.Disposable = EventsHub.EventsStream<LogEvent>()
            .ObserveOn(_immediateScheduler.Immediate)
            .SubscribeOn(_immediateScheduler.Immediate)
            .Where(x => x is ViewerOrientationChanged)
            .Subscribe(ev => publishedEvent = (ViewerOrientationChanged)ev);

        _platformInfo.Setup(x => x.IsTablet).Returns(isTablet);

        using var uut = new ViewerOrientationHandler(_container);

        // Act
        ViewerEvents.ViewerOrientationHasChanged.Publish(orientation, false);
        // 5,100 ms is 51,000,000 ticks at 100 ns per tick; the test expects the rotation event,
        // published with the false flag, to be out only after this advance of just over five
        // seconds.
        schedule.AdvanceBy(TimeSpan.FromMilliseconds(5_100).Ticks);

        Assert.Multiple(() =>
        {
            // Assert
            Assert.IsNotNull(publishedEvent);
            Assert.AreEqual("viewer_orientation_changed", publishedEvent!.Name);
            Assert.AreEqual(isTablet ? "tablet" : "smartphone",
                publishedEvent.Parameters["device_idiom"]);
            Assert.AreEqual(orientation == ViewportOrientation.Portrait ? "portrait" : "landscape",
                publishedEvent.Parameters["orientation"]);
        });

        analyticsEventSubscription.Dispose();
    }

    [Test]
    public void Constructor_DoubleRotationBackToInitialPortraitPosition_AnalyticsRotationEventIsNotSend()
    {
        var schedule = (ViewerOrientationScheduleProvider)ViewerOrientationScheduleProvider.Instance;
        schedule.Init();

        var wasAnalyticsEventPublished = false;
        var analyticsEventSubscription = new SerialDisposable();
        analyticsEventSubscription.Disposable = EventsHub.EventsStream<LogEvent>()
            .ObserveOn(_immediateScheduler.Immediate)
            .SubscribeOn(_immediateScheduler.Immediate)
            .Where(x => x is ViewerOrientationChanged)
            .Subscribe(ev => { wasAnalyticsEventPublished = true; });

        _platformInfo.Setup(x => x.IsTablet).Returns(false);

        using var uut = new ViewerOrientationHandler(_container);

        // Both rotations are published with no clock advance between them, and the test expects
        // that ending in portrait yields no rotation event, even after 5,100 ms.
        ViewerEvents.ViewerOrientationHasChanged.Publish(ViewportOrientation.Landscape, false);
        ViewerEvents.ViewerOrientationHasChanged.Publish(ViewportOrientation.Portrait, false);
        schedule.AdvanceBy(TimeSpan.FromMilliseconds(5_100).Ticks);

        // Assert
        Assert.IsFalse(wasAnalyticsEventPublished);

        analyticsEventSubscription.Dispose();
    }

    [Test]
    public void Constructor_DoubleRotationEachAfter5Seconds_AnalyticsRotationEventIsSendTwice()
    {
        var schedule = (ViewerOrientationScheduleProvider)ViewerOrientationScheduleProvider.Instance;
        schedule.Init();

        ViewerOrientationChanged? publishedEvent = null;
        var analyticsEventSubscription = new SerialDisposable();
        analyticsEventSubscription.Disposable = EventsHub.EventsStream<LogEvent>()
            .ObserveOn(_immediateScheduler.Immediate)
            .SubscribeOn(_immediateScheduler.Immediate)
            .Where(x => x is ViewerOrientationChanged)
            .Subscribe(ev => publishedEvent = (ViewerOrientationChanged)ev);

        _platformInfo.Setup(x => x.IsTablet).Returns(false);

        using var uut = new ViewerOrientationHandler(_container);

        // Act
        ViewerEvents.ViewerOrientationHasChanged.Publish(ViewportOrientation.Landscape, false);
        // 6,000 ms, or 60,000,000 ticks, is advanced after each rotation, so each rotation is
        // expected to produce its own event.
        schedule.AdvanceBy(TimeSpan.FromMilliseconds(6_000).Ticks);

        Assert.Multiple(() =>
        {
            // Assert
            Assert.IsNotNull(publishedEvent);
            Assert.AreEqual("viewer_orientation_changed", publishedEvent!.Name);
            Assert.AreEqual("landscape", publishedEvent.Parameters["orientation"]);
        });

        // Reset so that the next assertion can only pass on an event published by the second
        // rotation.
        publishedEvent = null;
        ViewerEvents.ViewerOrientationHasChanged.Publish(ViewportOrientation.Portrait, false);
        schedule.AdvanceBy(TimeSpan.FromMilliseconds(6_000).Ticks);

        Assert.Multiple(() =>
        {
            // Assert
            Assert.IsNotNull(publishedEvent);
            Assert.AreEqual("viewer_orientation_changed", publishedEvent!.Name);
            Assert.AreEqual("portrait", publishedEvent.Parameters["orientation"]);
        });

        analyticsEventSubscription.Dispose();
    }

    /// <summary>
    /// Declared after the tests but initialised with the fixture instance, so it is ready in every
    /// test; it supplies the immediate scheduler for the analytics subscriptions.
    /// </summary>
    private readonly IScheduleProvider _immediateScheduler = Core.Utils.Client.ImmediateScheduleProvider.Instance;

    /// <summary>
    /// Schedule provider for the rotation tests: every scheduler runs work inline except TaskPool,
    /// which is a TestScheduler whose virtual clock only moves when AdvanceBy is called.
    /// </summary>
    private sealed class ViewerOrientationScheduleProvider : IScheduleProvider
    {
        private readonly TestScheduler _testScheduler = new();

        public IScheduler CurrentThread => Scheduler.Immediate;
        public IScheduler UiScheduler => Scheduler.Immediate;
        public IScheduler Immediate => Scheduler.Immediate;
        public IScheduler NewThread => Scheduler.Immediate;
        public IScheduler TaskPool => _testScheduler;

        /// <summary>
        /// Private constructor, so instances come only from Instance.
        /// </summary>
        private ViewerOrientationScheduleProvider()
        {
        }

        public void AdvanceBy(long ticks)
        {
            _testScheduler.AdvanceBy(ticks);
        }

        public static IScheduleProvider Instance => new ViewerOrientationScheduleProvider();
    }
}
