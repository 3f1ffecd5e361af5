/*
 * A dc:date element with its opf:event attribute. The base parsing maps "publication", in any
 * case, to PUBLICATION and anything else to OTHER.
 */
using Majestic12;

namespace Ralmetra.Core.Epub.Meta
{
    public enum Event
    {
        OTHER,
        PUBLICATION
    }

	public class EpubDate : AbstractMetaTag<Event>
	{
        internal EpubDate(string id, HTMLchunk originalOpenChunk)
            : base(id, originalOpenChunk)
		{
		}

		protected override string Tag
		{
			get { return "dc:date"; }
		}

		protected override string TypeAttr
		{
			get { return "opf:event"; }
		}

        internal EpubDate(System.IO.BinaryReader reader)
            : base(reader)
        {
        }
	}
}
