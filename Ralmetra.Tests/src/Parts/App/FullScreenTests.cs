using Microsoft.Maui;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Ralmetra.Controls.Behavior;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The app draws under the system bars: a padded element keeps clear of the bars of its kind.
/// </summary>
public class FullScreenTests
{
    [Test]
    public void AToolBar_IsPaddedByTheStatusBarAndTheSideInsets_AsTheyStandAtTheLastRefresh()
    {
        UiThread.Install();
        ImmediateScheduleProvider.Instance.Init(true);
        var container = new Ralmetra.Mobile.IoC.DryIoc.DryIocAdapter();
        IoCContainer.ConfigureContainer(container);
        var screen = new Mock<IScreenInfo>();
        screen.SetupGet(s => s.HasFullscreenSupport).Returns(true);
        screen.SetupGet(s => s.StatusBarHeightDp).Returns(24);
        screen.SetupGet(s => s.CurrentBottomNavigationBarHeight).Returns(48);
        container.RegisterConstant(screen.Object);
        var toolBar = new ContentView { Padding = new Thickness(1) };
        var behavior = new FullScreenLayoutCompatPaddingBehavior { Kind = FullScreenPaddingKind.ToolBar };
        toolBar.Behaviors.Add(behavior);
        Assert.AreEqual(new Thickness(1, 25, 1, 1), toolBar.Padding);

        // The navigation bar moved to the side: the inset watcher asks for a refresh.
        screen.SetupGet(s => s.LeftPadding).Returns(48);
        FullScreenService.RequestRefresh();
        Assert.AreEqual(new Thickness(49, 25, 1, 1), toolBar.Padding);

        toolBar.Behaviors.Remove(behavior);
        Assert.AreEqual(new Thickness(1), toolBar.Padding);
    }
}
