/*
 * Reports whether LazyDownloadWorkflow marks the wrapped version info as downloading; anything
 * that is not a VersionInfoWrapper, including null, yields false.
 */
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Reader.Sync.Content;

namespace Ralmetra.Mobile.Shared
{
	public class LazyDownloadWorkflowWrapper : ILazyDownloadWorkflowWrapper
	{
		public bool IsDownloading(IVersionInfo versionInfo)
		{
			var versionInfoWrapper = versionInfo as VersionInfoWrapper;
			return versionInfoWrapper != null && LazyDownloadWorkflow.isDownloading(versionInfoWrapper.WrappedVersioninfo);
		}
	}
}
