/*
 * Tests the shared PreparingContentErrorService, which turns PreparingContentError events into
 * values on ErrorStream. From these tests: an error is replayed to subscribers that join after it
 * was published, and a repeat of an unhandled error for the same book is not emitted again. Once
 * ErrorHandled is called for an error, later subscribers no longer receive it. Because the service
 * is a single shared instance, each test's leftover errors must be handled in TearDown.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Sync;
using NUnit.Framework;

namespace Ralmetra.Tests.Sync;

[TestFixture]
public class PreparingContentErrorServiceTests
{
    /// <summary>
    /// The singleton keeps its state across tests, so the order of tests can matter if errors are
    /// left unhandled.
    /// </summary>
    private readonly IPreparingContentErrorService _sut = PreparingContentErrorService.Instance;
    private readonly CompositeDisposable _disposables = new CompositeDisposable();

    /// <summary>
    /// Sets up the immediate scheduler once for the whole fixture, so events and subscriptions
    /// deliver synchronously and counters can be checked straight away.
    /// </summary>
    static PreparingContentErrorServiceTests() => System.Reactive.Linq.ObservableExtensions.Init(ImmediateScheduleProvider.Instance, true);
    
    [SetUp]
    public void Setup() => _disposables.Clear();
    
    [Test]
    public void Service_Publish_On_ErrorStream_When_PreparingContentError_Is_Published_In_EventsHub()
    {
        var errorHandled = false;
        _sut.ErrorStream
            .Subscribe(error =>
            {
                _sut.ErrorHandled(error);
                errorHandled = true;
            })
            .DisposeWith(_disposables);

        SynchronizeEvents.PreparingContentError.Publish(Guid.NewGuid(), 0);
        Assert.IsTrue(errorHandled);
    }
    
    [Test]
    public void Equal_Errors_Are_Published_Only_While_There_Are_Not_Handled()
    {
        // Both publishes use the same book id, so the second counts as a duplicate of an error not
        // yet handled.
        var bookId = Guid.NewGuid();
        var errors = 0;
        _sut.ErrorStream
            .Subscribe(error => errors++)
            .DisposeWith(_disposables);

        SynchronizeEvents.PreparingContentError.Publish(bookId, 0);
        SynchronizeEvents.PreparingContentError.Publish(bookId, 0);
        // Nothing here calls ErrorHandled, so the second publish is suppressed; TearDown clears
        // the pending error afterwards.
        Assert.AreEqual(1, errors);
    }
    
    [Test]
    public void Errors_Are_Published_To_All_Subscribers()
    {
        var bookId = Guid.NewGuid();
        // The lock only guards the shared counter; with immediate scheduling, delivery happens on
        // the test thread.
        var sync = new object();
        var errors = 0;
    
        _sut.ErrorStream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
            })
            .DisposeWith(_disposables);
        
        _sut.ErrorStream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
            })
            .DisposeWith(_disposables);
    
        SynchronizeEvents.PreparingContentError.Publish(bookId, 0);
        // One event reaches both subscribers, giving 2.
        Assert.AreEqual(2, errors);
    }
    
    [Test]
    public void Errors_Are_Published_To_All_Subscribers_When_Then_Subscribe_After_Event_Was_Published()
    {
        var bookId = Guid.NewGuid();
        var sync = new object();
        var errors = 0;
    
        // The error is published before anyone subscribes, so this count depends on the service
        // replaying unhandled errors.
        SynchronizeEvents.PreparingContentError.Publish(bookId, 0);
        
        _sut.ErrorStream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
            })
            .DisposeWith(_disposables);
        
        _sut.ErrorStream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
            })
            .DisposeWith(_disposables);
        
        Assert.AreEqual(2, errors);
    }

    [Test]
    public void When_First_Subscriber_Handle_Event_Second_Wont_See_It()
    {
        var bookId = Guid.NewGuid();
        var sync = new object();
        var errors = 0;
    
        SynchronizeEvents.PreparingContentError.Publish(bookId, 0);
    
        // The stream is taken before the first subscriber handles the error. This shows that
        // handling it also hides it from a stream reference obtained earlier.
        var stream = _sut.ErrorStream;
        
        _sut.ErrorStream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
    
                // Because delivery is synchronous, the error is marked handled before the second
                // subscription below is made, so that subscriber gets nothing and the count stays
                // at 1.
                _sut.ErrorHandled(error);
            })
            .DisposeWith(_disposables);
        
        stream
            .Subscribe(error =>
            {
                lock (sync)
                {
                    errors++;
                }
            })
            .DisposeWith(_disposables);
        
        Assert.AreEqual(1, errors);
    }
    
    [TearDown]
    public void TearDown()
    {
        // This subscription receives any error still pending and marks it handled, so the next
        // test starts with an empty service. It is added before _disposables is cleared.
        _sut.ErrorStream
            .Subscribe(error => _sut.ErrorHandled(error))
            .DisposeWith(_disposables);
        
        _disposables.Clear();
    }
}
