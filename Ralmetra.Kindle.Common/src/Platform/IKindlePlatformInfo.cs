/*
 * Exposes the app version, the Kindle documents directory and the IsDroid flag.
 */
namespace Ralmetra.Kindle.Common.Platform
{
    public interface IKindlePlatformInfo
    {
        string AppVersion { get; }
        string KindleDocumentsDir { get; }
        bool IsDroid { get; }
    }
}
