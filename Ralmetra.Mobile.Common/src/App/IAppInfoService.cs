namespace Ralmetra.Mobile.Common.App;

/// <summary>
/// The installed app's version code and version name.
/// </summary>
public interface IAppInfoService
{
    int VersionCode { get; }

    string VersionName { get; }
}
