/*
 * A dc:contributor element whose opf:role value maps to a Contributor kind.
 */
using Majestic12;

namespace Ralmetra.Core.Epub.Meta
{
    public enum Contributor
    {
        OTHER,
        TRANSLATOR,
        EDITOR
    }

    public class EpubContributor : AbstractMetaTag<Contributor>
    {
        private const string ROLE_TRANSLATOR = "trl";
        private const string ROLE_EDITOR = "edt";

        /// <summary>
        /// Exact, case-sensitive match on the role code: "trl" gives TRANSLATOR, "edt" gives
        /// EDITOR, and any other value, null included, gives OTHER. Unlike the base parsing, enum
        /// names such as "translator" are not recognised.
        /// </summary>
        protected override Contributor ParseType()
        {
            switch (TypeId)
            {
                case ROLE_TRANSLATOR:
                    return Contributor.TRANSLATOR;
                case ROLE_EDITOR:
                    return Contributor.EDITOR;
                default:
                    return Contributor.OTHER;
            }
        }

        internal EpubContributor(string id, HTMLchunk originalOpenChunk)
            : base(id, originalOpenChunk)
        {
        }

        internal EpubContributor(System.IO.BinaryReader reader)
            : base(reader)
        {
        }

        protected override string Tag
        {
            get { return "dc:contributor"; }
        }

        protected override string TypeAttr
        {
            get { return "opf:role"; }
        }
    }
}
