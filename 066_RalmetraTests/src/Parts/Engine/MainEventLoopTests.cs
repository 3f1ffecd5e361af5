using System.Threading;
using NUnit.Framework;
using Ralmetra.Reader.ControlFlow;
using Ralmetra.Reader.ControlFlow.Events.Public;

namespace Ralmetra.Tests.Parts.Engine
{
    [TestFixture]
    public class MainEventLoopTests
    {
        [Test]
        public void DeliversAQueuedEventToItsHandler()
        {
            EngineHost.Start();
            var loop = new MainEventLoop();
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
                loop.waitForExit(5000);
            }
        }
    }
}
