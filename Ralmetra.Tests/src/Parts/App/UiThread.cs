using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// MAUI off-device: the test thread is the UI thread (bound changes need a dispatcher), and
/// controls find an empty set of system resources.
/// </summary>
internal sealed class UiThread : IDispatcherProvider, IDispatcher
{
    private static bool _installed;

    public static void Install()
    {
        if (_installed) return;
        _installed = true;
        DispatcherProvider.SetCurrent(new UiThread());
        var resources = new Mock<Microsoft.Maui.Controls.Internals.ISystemResourcesProvider>();
        resources.Setup(r => r.GetSystemResources()).Returns(new ResourceDictionary());
        DependencyService.RegisterSingleton(resources.Object);
    }

    public IDispatcher GetForCurrentThread() => this;

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timers off-device");
}
