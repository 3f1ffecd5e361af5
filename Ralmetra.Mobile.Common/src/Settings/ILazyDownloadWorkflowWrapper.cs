/*
 * Reports whether a given version is currently downloading.
 */
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common.Settings
{
    public interface ILazyDownloadWorkflowWrapper
    {
        bool IsDownloading(IVersionInfo versionInfo);
    }
}
