namespace Ralmetra.Kindle.Sync.Download.Cover;

/// <summary>
/// Cover service
/// </summary>
public interface IKindleCoverConverter
{
    /// <summary>
    /// Convert given cover and return path
    /// </summary>
    /// <param name="path">Cover path</param>
    Task<string> Convert(string path);
}
