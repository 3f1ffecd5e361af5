using System.Net;
using System.Net.Http;
using AndroidHost;
using Ralmetra.Main;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Navigation;
using Ralmetra.SignIn;
using Ralmetra.ViewModels;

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

    /// <summary>
    /// The operator's page (Login, Choose operator, Play) takes what its script posts: a wrong token
    /// is told and the page stays; the token message of the stand-in's form ends on the main screen
    /// with the account's book.
    /// </summary>
    [Test, Order(37)]
    public void OperatorPage_AWrongTokenIsTold_AndTheFormsTokenEndsOnTheMainScreenWithTheAccountsBook()
    {
        var title = AddServerBook("operator.epub");
        var navigation = IoCContainer.Instance.Resolve<IAppNavigationService>();
        try
        {
            Do(() => navigation.ResetNavigationStack(Ralmetra.Constants.Views.WelcomeView).Subscribe());
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage?.BindingContext is IWelcomeViewModel { InitInProgress: false }), _host.Screen.Render());
            foreach (var text in new[] { "Login", "Choose operator", "signin_play" })
                Do(() => Control(i => i.Tap != null && i.Text.Contains(text)).Tap());
            Assert.IsInstanceOf<OperatorLoginView>(_host.Screen.CurrentPage, _host.Screen.Render());

            PostMessage("{\"type\":\"APPPROXY:GSM_SSO_LOGIN\",\"data\":{\"domain\":\"PLAY\",\"login\":\"jan\",\"token\":\"wrong\"}}");
            Assert.IsTrue(WaitFor(() => global::Android.Widget.Toast.ShownToasts.LastOrDefault()?.Text == StringResources.protocol_invalid_token));
            Assert.IsInstanceOf<OperatorLoginView>(_host.Screen.CurrentPage, _host.Screen.Render());

            using var http = new HttpClient();
            var form = http.PostAsync($"http://{_server.Address}/play/login/",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = "jan", ["password"] = "secret" })).Result.Content.ReadAsStringAsync().Result;
            PostMessage(WebUtility.HtmlDecode(form.Split("<pre id=\"message\">")[1].Split("</pre>")[0]));
            Assert.IsTrue(WaitFor(() => _host.Screen.CurrentPage is MainView && _host.Screen.Render().Contains(title)), _host.Screen.Render());
        }
        finally
        {
            Do(() => navigation.ResetNavigationStack(Ralmetra.Constants.Views.MainView).Subscribe());
            SignOut();
        }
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
