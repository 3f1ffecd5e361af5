using System.Collections.Generic;
using Microsoft.Maui;

namespace Ralmetra.Controls;

/// <summary>
/// A page to load by its URL; with Data set, the fields are posted to the URL (a form post) by a
/// web view that can post.
/// </summary>
public class UrlHybridWebViewSource : HybridWebViewSource
{
    public const string AboutBlankUrl = "about:blank";

    public static UrlHybridWebViewSource AboutBlank => new() { Url = AboutBlankUrl };

    public string Url { get; set; }

    public Dictionary<string, string> Data { get; set; }

    public static implicit operator UrlHybridWebViewSource(string url) => new() { Url = url };

    public override void Load(IWebViewDelegate renderer)
    {
        if (Data != null && renderer is IHybridWebViewDelegate hybrid)
        {
            hybrid.LoadUrl(Url, Data);
            return;
        }

        renderer.LoadUrl(Url);
    }

    public override string ToString() => Url;
}
