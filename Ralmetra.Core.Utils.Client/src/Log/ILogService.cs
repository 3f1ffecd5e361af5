/*
 * Logging contract with debug, trace, warning and error levels, each addressed by a source object
 * or a string tag, plus Report overloads that attach an exception and extra data. It is
 * disposable, so its owner ends its lifetime.
 */
namespace Ralmetra.Core.Utils.Client.Log;

using System;

using Optional;

public interface ILogService : IDisposable
{
    void Debug(object target, string message);

    void Debug(string tag, string message);

    void Warning(object target, string message);

    void Warning(object target, string message, Exception exception);

    void Warning(string tag, string message);

    void Warning(string tag, string message, Exception exception);

    void Error(object target, string message, Exception exception);

    void Error(object target, string message);

    void Error(string tag, string message, Exception exception);

    void Trace(object target, string message);

    void Trace(string tag, string message);

    void Report(object target, Exception e, string key, string value);

    void Report(object target, Exception e, string additionalInfo);

    /// <summary>
    /// hiddenInfo uses the Optional library's Option, so it may hold no value.
    /// </summary>
    void Report(object target, Exception e, string additionalInfo, Option<string> hiddenInfo);
    void Report(string tag, Exception e, string additionalInfo);
}
