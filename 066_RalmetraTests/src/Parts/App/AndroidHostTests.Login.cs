using AndroidHost;
using Ralmetra.Main;

namespace Ralmetra.Tests.Parts.App;

public partial class AndroidHostTests
{
    // Explicit: the account it signs in stays in state shared across the process (after it, SignInTests'
    // ChosenCountry test finds a signed-in user when Car/ChooseCountry tests ran first). Run it by name.
    [Test, Order(2), Explicit("signs in for the whole test process")]
    public void LoginPage_WithTheServersAccount_ReachesTheMainScreen()
    {
        Do(() => Control(i => i.Tap != null && i.Text.Contains("Login", StringComparison.OrdinalIgnoreCase)).Tap());
        var fields = Do(() => _host.Screen.Items.Where(i => i.Type != null).ToList());
        Do(() => { fields[0].Type("jan"); fields[1].Type("secret"); });
        Do(() => Control(i => i.Type == null && i.Tap != null && i.Text.Contains("Login", StringComparison.OrdinalIgnoreCase)).Tap());

        // The sign-in runs off the main thread: the screen changes when its answer comes back.
        for (var waited = 0; waited < 30 && _host.Screen.CurrentPage is not MainView; waited++)
            _host.Looper.RunPending(TimeSpan.FromSeconds(1));
        Assert.IsInstanceOf<MainView>(_host.Screen.CurrentPage, _host.Screen.Render());
    }

    private Screen.Item Control(Func<Screen.Item, bool> which)
    {
        _host.Screen.Render();
        return _host.Screen.Items.First(which);
    }

    private T Do<T>(Func<T> action)
    {
        T result = default;
        _host.Looper.Dispatch(() => { _host.Screen.Render(); result = action(); });
        _host.Looper.RunPending(TimeSpan.FromSeconds(1));
        return result;
    }

    private void Do(Action action) => Do(() => { action(); return 0; });
}
