/*
 * Two image placements: centered, or scaled to fit while keeping the aspect ratio.
 */
namespace Ralmetra.Controls;

public enum ImageContentMode
{
    Center,
    ScaleAspectFit
}
