/*
 * Gives each test a fresh DryIoc container with a mocked publication-removal workflow and a mocked
 * dialog service, after first initialising the immediate schedule provider. The tests then check
 * that PublicationRemoveHandler throws ArgumentNullException for a null container in its
 * constructor and for a null argument to Handle. After every test, registrations in the static
 * SingleEventHandler are cleared so none carry over into the next test.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common.Events.DomainEvents;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class PublicationRemoveHandlerTests
{
    private readonly IScheduleProvider _schedule = Core.Utils.Client.ImmediateScheduleProvider.Instance;
    private IContainer _container = null!;
    private Mock<IPublicationRemoveWorkflow> _publicationRemoveWorkflow = null!;
    private Mock<IDialogService> _dialogService = null!;

    [SetUp]
    public void SetUp()
    {
        _schedule.Init();
        _publicationRemoveWorkflow = new Mock<IPublicationRemoveWorkflow>();
        _dialogService = new Mock<IDialogService>();

        _container = new DryIocAdapter();
        IoCContainer.ConfigureContainer(_container);
        _container.RegisterConstant(_publicationRemoveWorkflow.Object);
        _container.RegisterConstant(_dialogService.Object);
    }

    [TearDown]
    public void TearDown()
    {
        SingleEventHandler.Clear();
    }

    [Test]
    public void Constructor_ParameterIsNull_ThrowsArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => new PublicationRemoveHandler(null!));
    }

    [Test]
    public void Handle_ParametersIsNull_ThrowsArgumentNullException()
    {
        // The handler is built over the configured container, so the only null here is the
        // argument to Handle and the exception must come from Handle, not the constructor.
        var sut = new PublicationRemoveHandler(_container);
        Assert.Throws<ArgumentNullException>(() => sut.Handle(null!));
    }
}
