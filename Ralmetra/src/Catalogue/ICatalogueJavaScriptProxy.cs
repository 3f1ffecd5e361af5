/*
 * Injects the app proxy for a base URL and emits strings on EvalStream.
 */
using System;

namespace Ralmetra.Catalogue;

public interface ICatalogueJavaScriptProxy
{
    IObservable<string> EvalStream { get; }

    void InjectAppProxy(string baseUrl);
}
