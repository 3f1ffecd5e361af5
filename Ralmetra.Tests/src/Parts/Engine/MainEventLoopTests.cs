using System.Threading;
using NUnit.Framework;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events.Internal;
using Ralmetra.Reader.ControlFlow.Events.Public;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Utils.Book;

namespace Ralmetra.Tests.Parts.Engine
{
    [TestFixture]
    public class MainEventLoopTests
    {
        [Test]
        public void DeliversAQueuedEventToItsHandler()
        {
            EngineHost.Start();
            var loop = MainEventLoop.AppEventLoop ?? new MainEventLoop();
            LanguageChangedEvent received = null;
            var delivered = new ManualResetEventSlim();
            EventConsumers.Register<LanguageChangedEvent>(e => { received = e; delivered.Set(); });
            loop.startEventLoop();
            try
            {
                MainEventLoop.SendEvent(new LanguageChangedEvent(null, "en", "pl"));
                Assert.That(delivered.Wait(5000), Is.True);
                Assert.That(received.CurrentLanLocale, Is.EqualTo("pl"));
            }
            finally
            {
                loop.stopEventLoop();
                Assert.That(loop.waitForExit(5000), Is.True);
            }
        }

        [Test]
        public void OpeningAndClosingABook_ReturnToTheCaller()
        {
            EngineHost.Start();
            if (MainEventLoop.AppEventLoop == null) new MainEventLoop();
            DocumentInfo doc = DocObjectsFactory.CreateDocumentInfo(4343);
            doc.Name = "Lalka";
            doc.Category = CategoryInfo.Book;
            VersionInfo ver = DocObjectsFactory.CreateVersionInfo();
            ver.FileName = Docs.createDirectory();
            ver.ContentType = ContentType.EPUB;
            ver.Version = 1;
            ver.DownloadDate = ver.PublishDate = new DateTime(2020, 1, 2);
            doc.addVersion(ver);
            doc.save();
            File.WriteAllBytes(Docs.GetContentAbsolutePath(ver.FileName, "book.epub"), new byte[0]);

            var opener = new BookOpenEventProvider();
            var closer = new BookCloseEventProvider();
            try
            {
                Assert.That(Task.Run(() => opener.fireEpubOpeningEvent(ver)).Wait(5000), Is.True);
                Assert.That(ApplicationState.Current.CurrentDocumentVersion, Is.SameAs(ver));
                Assert.That(ApplicationState.Current.CurrentEpubName, Is.EqualTo("book.epub"));

                Assert.That(Task.Run(() => closer.FireEpubClosingEvent(null, false)).Wait(5000), Is.True);
                Assert.That(ApplicationState.Current.CurrentDocumentVersion, Is.Null);
            }
            finally
            {
                opener.Dispose();
                closer.Dispose();
            }
        }

        [Test]
        public void DeactivationPhases_SetTheDeactivationFlag_AndActivationLeavesIt()
        {
            EngineHost.Start();
            if (MainEventLoop.AppEventLoop == null) new MainEventLoop();

            MainEventLoop.ProcessEvent(new DeactivationEvent(DeactivationEvent.DeactivationState.Started));
            Assert.That(ApplicationState.Current.DeactivationInProgress, Is.True);
            MainEventLoop.ProcessEvent(new ActivationEvent(ActivationEvent.ActivationState.Ended));
            Assert.That(ApplicationState.Current.DeactivationInProgress, Is.True);
            MainEventLoop.ProcessEvent(new DeactivationEvent(DeactivationEvent.DeactivationState.Ended));
            Assert.That(ApplicationState.Current.DeactivationInProgress, Is.False);
        }

        [Test]
        public void ASuccessResult_HasItsChainedEventsHandled()
        {
            EngineHost.Start();
            var loop = MainEventLoop.AppEventLoop ?? new MainEventLoop();
            AskedEvent followed = null;
            var asked = new SucceedsAndChains();
            var follower = new SimpleEventHandler<FollowUpEvent, CallbackEventConsumer<FollowUpEvent>>(
                new CallbackEventConsumer<FollowUpEvent>(e => followed = e.Cause), MainEventLoop.EVENT_PRIORITY_CHAINED);
            loop.registerEventHandler(asked);
            loop.registerEventHandler(follower);
            try
            {
                var ev = new AskedEvent();
                MainEventLoop.ProcessEvent(ev);
                Assert.That(followed, Is.SameAs(ev));
            }
            finally
            {
                loop.stopEventHandler(asked);
                loop.stopEventHandler(follower);
            }
        }

        public class AskedEvent : AbstractBaseEvent<EventArgs>
        {
            public override EventType Type => EventType.Plugin;
            public override EventScope Scope => EventScope.Plugin;
        }

        public class FollowUpEvent : AbstractBaseEvent<EventArgs>
        {
            public AskedEvent Cause { get; set; }
            public override EventType Type => EventType.Chained;
            public override EventScope Scope => EventScope.Plugin;
        }

        private class Done : AEventResult { }

        /// <summary>Handles an asked event at once (Success) and chains a follow-up to it.</summary>
        private class SucceedsAndChains : AGenericEventHandler<AskedEvent, AEventResult>
        {
            public override ushort Priority => 100;
            protected override AEventResult doHandle(AskedEvent ev, ApplicationState state)
            {
                var result = new Done { Status = EventResultStatus.Success };
                result.ChainEvent(new FollowUpEvent { Cause = ev });
                return result;
            }
            public override bool handlesType(EventType type) => type == EventType.Plugin;
            public override bool handlesScope(EventScope scope) => scope == EventScope.Plugin;
            public override bool handlesChain(string chainName) => true;
        }
    }
}
