/*
 * Adapts a reader database ContentInfo record to IContentInfoWrapper, passing DownloadedSize
 * straight through and persisting changes with the record's own save.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Mobile.Shared
{
	public class ContentInfoWrapper : IContentInfoWrapper
	{
		internal ContentInfo WrappedContentInfo { get; private set; }

		public ContentInfoWrapper(ContentInfo contentInfo)
		{
			WrappedContentInfo = contentInfo;
		}

		public int DownloadedSize
		{
			get { return WrappedContentInfo.DownloadedSize; }
			set { WrappedContentInfo.DownloadedSize = value; }
		}

		public void Save()
		{
			WrappedContentInfo.save();
		}
	}
}
