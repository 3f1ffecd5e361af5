namespace Ralmetra.Core.Documents.Epub {

    /// <summary>
    /// Class used to flatten NCX structure - allowing for fast chapter flipping
    /// </summary>
    public class FlattenedNavPoint : Ncx.NavPoint {
        /// <summary>
        /// Information about depth of navigation.
        /// </summary>
        public NavPointNestLevel NestingLevel { get; protected set; }
        /// <summary>
        /// Accurate depth of navigation.
        /// </summary>
        public int ActualLevel { get; protected set; }
        /// <summary>
        /// Sequential order of this navigation point.
        /// </summary>
        public int DeclarationOrder { get; set; }

        /// <summary>
        /// Constructor. Constructs based on the navigation point and its nesting depth in NCX file.
        /// </summary>
        /// <param name="p">Navigation point.</param>
        /// <param name="level">Depth (level) of the point.</param>
        public FlattenedNavPoint(Ncx.NavPoint p, int level)
            : base() {
            // The copy is made first because the base class has no copy constructor.
            copyNavInfo(p);
            ActualLevel = level;

            // Depth 0 is TOP, depth 1 is NESTED, and anything deeper is LEAF; ActualLevel keeps
            // the exact depth.
            if (level == 0)
                NestingLevel = NavPointNestLevel.TOP;
            else if (level == 1)
                NestingLevel = NavPointNestLevel.NESTED;
            else
                NestingLevel = NavPointNestLevel.LEAF;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected FlattenedNavPoint() {

        }

        /// <summary>
        /// private method that copies all needed fields. Hides bad design of class Ncx.NavPoint - no way to inherit info.
        /// </summary>
        /// <param name="p"></param>
        protected void copyNavInfo(Ncx.NavPoint p) {
            // A new Content is built, so changing the href here leaves the source point untouched;
            // its src setter decodes the value again.
            content = new Ncx.NavPoint.Content
            {
                src = p.content.src,
                href = p.content.href
            };
            // navLabel is shared by reference and child navPoints are not copied, so the flattened
            // point has no children.
            id = p.id;
            navLabel = p.navLabel;
            playOrder = p.playOrder;
        }
    }
}
