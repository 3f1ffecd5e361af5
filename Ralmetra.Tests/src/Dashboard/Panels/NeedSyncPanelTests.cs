/*
 * Tests NeedSyncPanel, a low-priority informational panel whose Command publishes PanelAction.Sync
 * and then follows ISyncManager.IsSynchronizing. NeedSyncPanel takes no constructor arguments, and
 * each test supplies a mocked log service and sync manager only through a fresh DryIoc container
 * installed globally. Executing Command while InProgress is false sets InProgress to true. A
 * following true then false on IsSynchronizing clears it and publishes SyncForcedFromDashboard on
 * EventsHub. Values after that cycle no longer change the panel, and when InProgress is already
 * true before Command runs, the sync values leave it set.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.RuntimeEvents;
using Ralmetra.Events.Dashboard;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Moq;
using NUnit.Framework;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Tests.Dashboard.Panels
{
    [TestFixture]
    public class NeedSyncPanelTests
    {
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;
        private readonly Mock<ILogService> _logService = new();
        private IContainer _container;

        /// <summary>
        /// Both _container and _syncManager are replaced in SetUp before every test, so no setup
        /// leaks between tests.
        /// </summary>
        private Mock<ISyncManager> _syncManager;

        [SetUp]
        public void SetUp()
        {
            // SetupAllProperties makes the mock's properties store and return assigned values;
            // IsSynchronizing is still set up explicitly in each test.
            _syncManager = new Mock<ISyncManager>(MockBehavior.Default).SetupAllProperties();
            _logService.SetupAllProperties();
            _container = new DryIocAdapter();

            IoCContainer.ConfigureContainer(_container);
            _container.RegisterConstant(_logService.Object);
            _container.RegisterConstant(_syncManager.Object);
        }

        [Test]
        public void NeedSyncPanel_Initializes_Priority_And_Kind()
        {
            var panel = new NeedSyncPanel();
            Assert.AreEqual(PanelKind.Informational, panel.Kind);
            Assert.AreEqual(PanelPriority.Low, panel.Priority);
        }
        
        [Test]
        public void NeedSyncPanel_Command_Publish_Sync_PanelAction_On_CommandRequest_Stream()
        {
            // Observable.Empty completes at once with no values, so anything reading
            // IsSynchronizing during the test sees no sync activity.
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            panel.Command.Execute(null);
        }
        
        [Test]
        public void NeedSyncPanel_Subscribe_To_SyncManager_Is_Synchronizing_Stream_When_Command_Executed()
        {
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            panel.Command.Execute(null);

            // VerifyGet passes only if IsSynchronizing was read at least once, which shows Command
            // reached the sync manager.
            _syncManager.VerifyGet(x => x.IsSynchronizing);
        }
        
        [Test]
        public void NeedSyncPanel_Updates_InProgress_When_SyncManager_IsSynchronizing()
        {
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            // The setup is replaced after construction but before Command runs, so the stream the
            // panel gets is this subject, pushed by hand below.
            var subject = new Subject<bool>();
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(subject);

            panel.Command.Execute(null);
            
            // InProgress is already true right after Command, before the sync manager reports
            // anything.
            Assert.IsTrue(panel.InProgress);
            
            // A true then false models one sync starting and finishing; the false is what clears
            // InProgress.
            subject.OnNext(true);
            subject.OnNext(false);
            
            Assert.IsFalse(panel.InProgress);
        }
        
        [Test]
        public void NeedSyncPanel_CallsEventAfterSynchronization_EventIsCalled()
        {
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            var subject = new Subject<bool>();
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(subject);

            panel.Command.Execute(null);
            
            Assert.IsTrue(panel.InProgress);

            var wasPublished = false;
            // Subscribed before the sync values are pushed so the completion event is caught;
            // Take(1) drops the subscription after it fires.
            EventsHub.EventsStream<SyncForcedFromDashboard>().Take(1).Subscribe(_ =>
            {
                wasPublished = true;
            });
            
            subject.OnNext(true);
            // The true value alone does not publish the event; only the false that follows it
            // does.
            Assert.IsFalse(wasPublished);
            subject.OnNext(false);
            Assert.IsTrue(wasPublished);
        }
        
        [Test]
        public void NeedSyncPanel_Release_SyncManager_Subscription_After_Recycling()
        {
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            var subject = new Subject<bool>();
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(subject);

            panel.Command.Execute(null);
            
            Assert.IsTrue(panel.InProgress);
            
            subject.OnNext(true);
            subject.OnNext(false);
            
            Assert.IsFalse(panel.InProgress);

            // After one full cycle, InProgress is set by hand. More values on the same subject
            // leave it true, showing the panel no longer follows that stream.
            panel.InProgress = true;
            subject.OnNext(true);
            subject.OnNext(false);
            
            Assert.IsTrue(panel.InProgress);
        }

        [Test]
        public void NeedSyncPanel_Do_Not_Subscribe_To_SyncManager_When_InProgress_Is_True()
        {
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(Observable.Empty<bool>());

            var panel = new NeedSyncPanel();

            // Command then runs with the panel already marked as in progress.
            panel.InProgress = true;
            
            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.Sync, panelAction));

            var subject = new Subject<bool>();
            _syncManager.SetupGet(x => x.IsSynchronizing).Returns(subject);

            panel.Command.Execute(null);
            
            Assert.IsTrue(panel.InProgress);
            
            subject.OnNext(true);
            subject.OnNext(false);
            
            // The true and false pushed on the subject did not clear InProgress, so that stream
            // had no effect on the panel.
            Assert.IsTrue(panel.InProgress);
        }
    }
}
