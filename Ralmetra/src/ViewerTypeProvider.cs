using Android.Widget;
using Ralmetra.Activities.Audio;
using Ralmetra.Activities.WP7Epub;
using Ralmetra.Android.Eink;
using Ralmetra.Reader.Db.Documents;
using System;

namespace Ralmetra
{
	/// <summary>
	/// Maps book formats to viewer activity types; only EPUB and audio have viewers here, the
	/// others throw.
	/// </summary>
	public class ViewerTypeProvider : IViewerTypeProvider
	{

		public Type GetEpubViewerType()
		{
			// The EPUB viewer (WP7EpubReader) needs the older reader engine, which is not in this
			// build (README); like PDF, EPUB then has no viewer here.
			throw new NotSupportedException();
		}

		public Type GetPdfViewerType()
		{
			// Callers must be ready for NotSupportedException; PDF has no viewer in this build.
			throw new NotSupportedException();
		}

		public Type GetAudioViewerType()
		{
			return typeof(PlayerActivity);
		}

		public Type GetMobiViewerType()
		{
			throw new NotSupportedException();
		}

		public Type GetAppLauncherType(VersionInfo version)
		{
			throw new NotSupportedException();
		}
	}
}
