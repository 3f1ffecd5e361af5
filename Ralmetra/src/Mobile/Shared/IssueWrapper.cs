/*
 * Moves a wrapped version record to trash through the reader's Issue helper; IVersionInfo
 * implementations other than VersionInfoWrapper are ignored without error.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Utils.Db;

namespace Ralmetra.Mobile.Shared
{
	public class IssueWrapper : IIssueWrapper
	{
		public void MoveToTrash(IVersionInfo versionInfo, bool deletePaper, bool removeFromShelves = true)
		{
			var wrapper = versionInfo as VersionInfoWrapper;
			if(wrapper == null) return;
			Issue.moveToTrash(wrapper.WrappedVersioninfo, deletePaper, removeFromShelves);
		}
	}
}
