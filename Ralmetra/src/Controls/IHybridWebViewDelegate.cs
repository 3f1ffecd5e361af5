/*
 * Web view delegate extension that loads a URL together with a string-to-string dictionary.
 */
using System.Collections.Generic;
using Microsoft.Maui;

namespace Ralmetra.Controls;

public interface IHybridWebViewDelegate : IWebViewDelegate
{
    void LoadUrl(string url, Dictionary<string, string> data);
}
