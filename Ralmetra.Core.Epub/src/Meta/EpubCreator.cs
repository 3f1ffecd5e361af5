/*
 * A dc:creator element whose opf:role tells whether it names an author.
 */
using Majestic12;

namespace Ralmetra.Core.Epub.Meta
{
    public enum CreatorRole
    {
        OTHER,
        AUTHOR
    }

    public class EpubCreator : AbstractMetaTag<CreatorRole>
    {
        private const string ROLE_AUTHOR = "aut";

        /// <summary>
        /// Only the exact, case-sensitive "aut" yields AUTHOR; any other role, a missing one
        /// included, yields OTHER.
        /// </summary>
        protected override CreatorRole ParseType()
        {
            if (TypeId == ROLE_AUTHOR)
            {
                return CreatorRole.AUTHOR;
            }
            return CreatorRole.OTHER;
        }

        protected override string Tag
        {
            get { return "dc:creator"; }
        }

        protected override string TypeAttr
        {
            get { return "opf:role"; }
        }

        internal EpubCreator(string id, HTMLchunk originalOpenChunk)
            : base(id, originalOpenChunk)
        {
        }

        internal EpubCreator(System.IO.BinaryReader reader)
            : base(reader)
        {
        }
    }
}
