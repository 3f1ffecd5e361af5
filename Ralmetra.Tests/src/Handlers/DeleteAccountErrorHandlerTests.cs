/*
 * Checks the null guards of DeleteAccountErrorHandler: its constructor rejects a null container,
 * and Handle rejects a null event argument. SetUp builds a fresh dialog-service mock and container
 * and clears SingleEventHandler before every test.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Common.Events.DomainEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class DeleteAccountErrorHandlerTests
{
    private Mock<IDialogService> _dialogService;
    private IContainer _container;

    [SetUp]
    public void Setup()
    {
        _ = ImmediateScheduleProvider.Instance.Init(true);

        _dialogService = new Mock<IDialogService>();
        _container = new DryIocAdapter();
        _ = _container.RegisterConstant(_dialogService.Object);
        SingleEventHandler.Clear();
    }

    [Test]
    public void Constructor_ThrowsANR_ContainerIsNull()
    {
        _ = Assert.Throws<ArgumentNullException>(() =>
        {
            _ = new DeleteAccountErrorHandler(null);
        });
    }

    [Test]
    public void Handle_ThrowsANE_EventParamIsNull()
    {
        var sut = new DeleteAccountErrorHandler(_container);
        _ = Assert.Throws<ArgumentNullException>(() =>
        {
            // Here default is null for the event parameter type, which the test expects to be
            // refused with ArgumentNullException.
            sut.Handle(default);
        });
    }
}
