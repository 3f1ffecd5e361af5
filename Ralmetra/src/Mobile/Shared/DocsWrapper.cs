/*
 * Deletes stored documents through the reader's Docs store, either by a wrapped content record or
 * by file name.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.IO;

namespace Ralmetra.Mobile.Shared
{
	public class DocsWrapper : IDocsWrapper
	{
		public void Delete(IContentInfoWrapper contentInfo)
		{
			var wrapper = contentInfo as ContentInfoWrapper;
			// Only this assembly's ContentInfoWrapper exposes the underlying record, so any other
			// implementation is ignored without error.
			if(wrapper == null) return;
			Docs.Delete(wrapper.WrappedContentInfo);
		}

		public void Remove(string fileName)
		{
			Docs.remove(fileName);
		}
	}
}
