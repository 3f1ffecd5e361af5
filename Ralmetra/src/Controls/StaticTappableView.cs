namespace Ralmetra.Controls;

/// <summary>
/// A tappable view whose tap is a touch that ends where it began: a finger that moves on (a
/// scroll through the view) runs no command.
/// </summary>
public class StaticTappableView : BaseTappableView
{
}
