/*
 * Two direction enums: Direction is horizontal only, and FlingDirection adds Down and Up.
 */
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public enum Direction
{
    Left, Right
}

public enum FlingDirection
{
    Left, Right, Down, Up
}
