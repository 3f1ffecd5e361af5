namespace Ralmetra.Core.Utils.Client.Log;

using System;

using Optional;

/// <summary>
/// The app's log service base: levels, message format and the rolling trace come from the
/// Kindle client's BaseLogService; this adds the members of this assembly's ILogService.
/// </summary>
public abstract class BaseLogService : Ralmetra.Kindle.Utils.Client.Log.BaseLogService, ILogService
{
    /// <summary>
    /// Holds the first log service constructed; later instances never replace it.
    /// </summary>
    internal static new Option<ILogService> Instance { get; private set; }

    protected BaseLogService()
    {
        Instance.MatchNone(() => Instance = Option.Some<ILogService>(this));
    }

    /// <summary>
    /// The hidden info goes with the report only where a subclass sends it somewhere apart.
    /// </summary>
    public virtual void Report(object target, Exception e, string additionalInfo, Option<string> hiddenInfo) =>
        Report(target, e, additionalInfo);

    public virtual void Report(string tag, Exception e, string additionalInfo) => Error(tag, additionalInfo, e);

    /// <summary>
    /// The Kindle client sets the user through this instance member; it goes on to the subclass's own user hook.
    /// </summary>
    public override void SetUserId(string userId) => ApplyUserId(userId);

    protected abstract void ApplyUserId(string userId);
}
