/*
 * Transition axes: horizontal, vertical, or the AlwaysRight case.
 */
namespace Ralmetra.Controls;

public enum TransitionDirection
{
    Horizontal, Vertical, AlwaysRight
}
