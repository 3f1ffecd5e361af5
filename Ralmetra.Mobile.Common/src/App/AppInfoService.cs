/*
 * Exposes the app's version code and name, each read once from a subclass hook on first access and
 * then cached.
 */
using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.App;

public abstract class AppInfoService : IAppInfoService
{
    private readonly Lazy<int> _versionCodeLazy;
    private readonly Lazy<string> _versionNameLazy;

    protected AppInfoService()
    {
        // The hooks are wrapped here rather than called, so they run only after derived
        // constructors have finished.
        _versionCodeLazy = new Lazy<int>(ReadVersionCode);
        _versionNameLazy = new Lazy<string>(ReadVersionName);
    }

    public int VersionCode => _versionCodeLazy.Value;
    public string VersionName => _versionNameLazy.Value;

    protected abstract int ReadVersionCode();
    protected abstract string ReadVersionName();
}
