/*
 * Test Application that lets MAUI controls be created without a running platform. The constructor
 * registers a mocked ISystemResourcesProvider with DependencyService; the mock returns an empty
 * ResourceDictionary. CreateWindow returns the TestWindow given to the second constructor, or
 * otherwise a new TestWindow around a fresh ContentPage.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Controls.Internals;
using Moq;
using Optional;
using Prism.Navigation;

namespace Ralmetra.Tests.Navigation;

public class TestApp : Application
{
    Optional.Option<Page> _withPage;
    Optional.Option<TestWindow> _window;

    public TestApp()
    {
        var provider = new Mock<ISystemResourcesProvider> { };

        // this is an empty dictionary, can extend by adding entries that the tests need
        provider.Setup(provider => provider.GetSystemResources()).Returns(new ResourceDictionary());

        DependencyService.RegisterSingleton(provider.Object);
    }

    public TestApp(TestWindow window) : this()
    {
        // SomeNotNull yields None for a null window, so a null window is rejected here.
        if (!window.SomeNotNull().HasValue)
        {
            throw new ArgumentNullException(nameof(window));
        }

        _window = window.Some();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        var contentPage = _withPage.ValueOr(() => new ContentPage());

        return _window.ValueOr(() => new TestWindow(contentPage));
    }
}
