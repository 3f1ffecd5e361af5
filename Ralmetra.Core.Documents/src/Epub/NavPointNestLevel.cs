/*
 * Three navigation point depths, numbered 0 (top) to 2 (leaf).
 */
namespace Ralmetra.Core.Documents.Epub
{
    public enum NavPointNestLevel
    {
        TOP = 0,
        NESTED = 1,
        LEAF = 2
    }
}
