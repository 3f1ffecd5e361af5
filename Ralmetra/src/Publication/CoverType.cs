/*
 * Distinguishes the source of a cover: a placeholder, a local cover or a remote cover.
 */
namespace Ralmetra.Publication
{
    public enum CoverType
    {
        PlaceHolder,
        Local,
        Remote
    }
}
