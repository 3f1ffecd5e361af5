/*
 * Tests that ViewerStateService follows the static CurrentOpenEpubChanged domain event only after
 * Init. Without Init a published id is ignored; after Init, Some sets CurrentEbookId and None
 * clears it.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Viewer;
using NUnit.Framework;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Tests.Viewer;

[TestFixture]
public class ViewerStateServiceTests
{
    private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

    [SetUp]
    public void SetUp()
    {
        // Each test gets the immediate schedule provider, and the assertions right after each
        // Publish count on the update being visible by then.
        System.Reactive.Linq.ObservableExtensions.Init(_schedule);
    }

    [Test]
    public void Init_InitNotCalled_EventNotConsumed()
    {
        ViewerStateService service = new();
        
        Assert.IsFalse(service.CurrentEbookId.HasValue);
        // The id is published without Init, so CurrentEbookId must stay empty.
        DomainEvents.CurrentOpenEpubChanged.Publish(Option.Some(Guid.NewGuid()));
        Assert.IsFalse(service.CurrentEbookId.HasValue);
    }
    
    [Test]
    public void CurrentEbookId_SetResetValue_ValueAdjusted()
    {
        ViewerStateService service = new();
        service.Init();
        Assert.IsFalse(service.CurrentEbookId.HasValue);

        Guid value = Guid.NewGuid();
        DomainEvents.CurrentOpenEpubChanged.Publish(Option.Some(value));
        Assert.AreEqual(value, service.CurrentEbookId.ValueOrFailure());

        DomainEvents.CurrentOpenEpubChanged.Publish(Option.None<Guid>());
        Assert.IsFalse(service.CurrentEbookId.HasValue);
    }
}
