/*
 * Seven transition kinds: fade, flip, scale, and a slide from each of four sides.
 */
namespace Ralmetra.Controls;

public enum TransitionType
{
    Fade,
    Flip,
    Scale,
    SlideFromLeft,
    SlideFromRight,
    SlideFromTop,
    SlideFromBottom
}
