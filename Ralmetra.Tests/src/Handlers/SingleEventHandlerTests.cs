/*
 * Tests the static SingleEventHandler registry: registering a factory for a handler type, refusing
 * a second factory for the same type, building a new handler for each published event, dropping
 * registrations on Clear, and receiving an event published before registration when the replay
 * stream is used. FakeHandler keeps its instance and handled-event counts in static properties, so
 * TearDown resets both counters and clears the registry after every test.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class SingleEventHandlerTests
{
    [Test]
    public void Register_ForNull_ThrowsException()
    {
    }
    
    [Test]
    public void Register_ForFactoryMethod_ReturnsOk()
    {
        Assert.AreEqual(SingleEventHandler.Result.Ok, SingleEventHandler.Register(() => new FakeHandler()));
    }

    [Test]
    public void Register_ForSecondHandlerForTheSameType_ReturnsAlreadyRegistered()
    {
        //Act
        SingleEventHandler.Register(() => new FakeHandler());

        //Assert
        Assert.AreEqual(SingleEventHandler.Result.AlreadyRegistered, SingleEventHandler.Register(() => new FakeHandler()));
    }
    
    [Test]
    public void Register_ForFactoryMethod_SubscribeToEvents()
    {
        //Act
        SingleEventHandler.Register(() => new FakeHandler());
        
        EventsHub.Publish(new object());
        
        //Assert
        Assert.AreEqual(1, FakeHandler.InstanceCount);
        Assert.AreEqual(1, FakeHandler.HandledEvents);
    }
    
    [Test]
    public void SingleEventHandler_ForEachPublishedEvent_CreatesHandler()
    {
        //Act
        SingleEventHandler.Register(() => new FakeHandler());
        // Two publishes give two instances rather than one reused handler, because the registered
        // factory runs once per event.
        EventsHub.Publish(new object());
        EventsHub.Publish(new object());
        
        //Assert
        Assert.AreEqual(2, FakeHandler.InstanceCount);
        Assert.AreEqual(2, FakeHandler.HandledEvents);
    }
    
    [Test]
    public void Clear_Invocation_RemovesHandlers()
    {
        //Act
        SingleEventHandler.Register(() => new FakeHandler());
        // Clear runs before the publish, so the factory never runs and both counters stay at zero.
        SingleEventHandler.Clear();
        
        EventsHub.Publish(new object());
        
        //Assert
        Assert.AreEqual(0, FakeHandler.InstanceCount);
        Assert.AreEqual(0, FakeHandler.HandledEvents);
    }
    
    [Test]
    public void SingleEventHandler_TestReplaySubject_SendEventBeforeHandler()
    {
        //Arrange
        ReplayEventsHub.PublishReplay(new object());

        //Act
        SingleEventHandler.Register(() => new FakeHandler(), ReplayEventsHub.EventsStream<object>);
        // One event was buffered before Register and one is published after it, and through the
        // replay stream both reach new handlers, giving 2 instances and 2 handled events.
        ReplayEventsHub.PublishReplay(new object());
        
        //Assert
        Assert.AreEqual(2, FakeHandler.InstanceCount);
        Assert.AreEqual(2, FakeHandler.HandledEvents);
    }

    [TearDown]
    public void TearDown()
    {
        FakeHandler.HandledEvents = 0;
        FakeHandler.InstanceCount = 0;

        SingleEventHandler.Clear();
    }
    
    private class FakeHandler : ISingleEventHandler<object>
    {
        /// <summary>
        /// Lock object shared by all instances, guarding the static counters that any instance may
        /// update.
        /// </summary>
        private static object Sync = new object();
        
        public static int InstanceCount { get; set; }
        public static int HandledEvents { get; set; }

        public FakeHandler()
        {
            lock (Sync)
            {
                InstanceCount++;
            }
        }

        /// <summary>
        /// The generic Handle does nothing and only the non-generic one counts, so the
        /// handled-event counts in these tests arrive through the non-generic interface.
        /// </summary>
        void ISingleEventHandler<object>.Handle(object @event) { }
        void ISingleEventHandler.Handle(object @event)
        {
            lock (Sync)
            {
                HandledEvents++;
            }
        }
    }
}
