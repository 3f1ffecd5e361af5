/*
 * Checks with NullGuardUtils that PushToMainScreenHandler guards every constructor and public
 * method against null arguments. Each test gets a new DryIoc container holding a mocked
 * main-screen tabs controller, which is registered before the container is configured as the IoC
 * container; the container is disposed after each test.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Handlers;
using Ralmetra.Main;
using static Ralmetra.Mobile.Common.Events.PushEvents;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Tests.Utils;
using Microsoft.Reactive.Testing;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Handlers;

[TestFixture]
public class PushToMainScreenHandlerTests
{
    private DryIocAdapter _container = null!;
    private Mock<IMainScreenTabsController> _tabsController = null!;

    [SetUp]
    public void Setup()
    {
        _tabsController = new Mock<IMainScreenTabsController>();

        _container = new DryIocAdapter();
        _container.RegisterConstant(_tabsController.Object);

        IoCContainer.ConfigureContainer(_container);
    }

    [TearDown]
    public void TearDown()
    {
        _container.Dispose();
    }

    [Test]
    public void VerifyThatPushToMainScreenHandlerHasNullGuards()
    {
        NullGuardUtils.AssertNullGuardOnAllConstructors(typeof(PushToMainScreenHandler));
        NullGuardUtils.AssertNullGuardOnAllPublicMethods(typeof(PushToMainScreenHandler));
    }
}
