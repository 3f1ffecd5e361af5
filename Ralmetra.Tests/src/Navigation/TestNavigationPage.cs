/*
 * NavigationPage for tests that installs a TestNavigationHandler at construction; Handler is null
 * if another handler type replaces it.
 */
using Ralmetra.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Moq;
using Prism.Navigation;

namespace Ralmetra.Tests.Navigation;

public class TestNavigationPage : NavigationPage
{
    internal TestNavigationPage(Page? root = null) : base(root)
    {
        Title = "TestNavigationPage";

        base.Handler = new TestNavigationHandler { };
    }

    public new TestNavigationHandler? Handler => base.Handler as TestNavigationHandler;
}
