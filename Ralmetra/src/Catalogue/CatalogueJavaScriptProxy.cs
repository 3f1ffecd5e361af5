using System;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Optional;

namespace Ralmetra.Catalogue;

/// <summary>
/// The app's side of a catalogue page's script bridge. InjectAppProxy gives the page
/// window.appProxy, whose postMessage hands a message (text or object) to the web view's
/// HybridWebViewJavaScriptBridge (which passes it to the view model's
/// JavaScriptMessageReceivedCommand), and tells the page the proxy is there; the page answers
/// APPPROXY:APP_PROXY_REGISTERED. Messages to the page go as window.postMessage to the page's origin,
/// once the proxy is injected.
/// </summary>
public class CatalogueJavaScriptProxy : ICatalogueJavaScriptProxy
{
    public const string BridgeName = "HybridWebViewJavaScriptBridge";
    public const string RegisterAppProxyType = "APPPROXY:REGISTER_APP_PROXY";
    public const string SetThemeType = "APPPROXY:SET_THEME";

    private readonly Subject<string> _evalStream = new();
    private Option<string> _baseUrl = Option.None<string>();

    public IObservable<string> EvalStream => _evalStream;

    public void InjectAppProxy(string baseUrl)
    {
        _baseUrl = baseUrl.Some();
        var origin = JsonConvert.SerializeObject(baseUrl);
        _evalStream.OnNext(
            "(function(){" +
            "window.appProxy={postMessage:function(m){" + BridgeName + ".postMessage(typeof m==='string'?m:JSON.stringify(m));}};" +
            $"window.postMessage({Serialize(RegisterAppProxyType, null)},{origin});" +
            "})();");
    }

    /// <summary>
    /// Sends the theme to the page; false (nothing sent) while no proxy is injected.
    /// </summary>
    public bool TrySendSetTheme(CatalogueTheme theme) =>
        TrySend(SetThemeType, new CatalogueJavaScriptMessageData { Theme = theme.ToString().ToLowerInvariant() });

    private bool TrySend(string type, CatalogueJavaScriptMessageData data) =>
        _baseUrl.Match(baseUrl =>
        {
            _evalStream.OnNext($"window.postMessage({Serialize(type, data)},{JsonConvert.SerializeObject(baseUrl)});");
            return true;
        }, () => false);

    private static string Serialize(string type, CatalogueJavaScriptMessageData data) =>
        JsonConvert.SerializeObject(new CatalogueJavaScriptMessage { Type = type, Data = data },
            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
}
