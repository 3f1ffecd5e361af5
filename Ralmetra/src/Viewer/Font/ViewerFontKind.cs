/*
 * Lists the three kinds a viewer font can be: default, embedded or external.
 */
namespace Ralmetra.Viewer.Font
{
    public enum ViewerFontKind
    {
        Default,
        Embedded,
        External
    }
}
