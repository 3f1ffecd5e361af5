using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

/// <summary>
/// The source of the app's hybrid web views; a plain string stands for the URL to load.
/// </summary>
public abstract class HybridWebViewSource : WebViewSource
{
    public static implicit operator HybridWebViewSource(string url) => (UrlHybridWebViewSource)url;
}
