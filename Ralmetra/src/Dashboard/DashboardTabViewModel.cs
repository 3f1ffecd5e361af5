using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.ViewModels;
using Prism.Navigation;

namespace Ralmetra.Dashboard;

/// <summary>
/// The dashboard tab of the main screen: holds the dashboard (the page binds to it as
/// <c>Dashboard</c>) and starts or stops its work as the tab comes and goes.
/// </summary>
public class DashboardTabViewModel : MainScreenItemViewModel
{
    public DashboardTabViewModel(IContainer container) : base(container)
    {
        Dashboard = container.Resolve<IDashboardViewModel>();
    }

    public IDashboardViewModel Dashboard { get; }

    protected override MainScreenTab Tab => MainScreenTab.Dashboard;

    public override void OnNavigatedTo(INavigationParameters parameters)
    {
        Dashboard.OnNavigatedTo();
        base.OnNavigatedTo(parameters);
    }

    public override void OnBecomeActive()
    {
        base.OnBecomeActive();
        Dashboard.OnBecomeActive();
    }

    public override void OnBecomeInactive()
    {
        Dashboard.OnBecomeInactive();
        base.OnBecomeInactive();
    }
}
