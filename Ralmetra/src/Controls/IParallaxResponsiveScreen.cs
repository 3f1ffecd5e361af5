namespace Ralmetra.Controls;

/// <summary>
/// Marks a parallax screen whose layout follows the screen size.
/// </summary>
public interface IParallaxResponsiveScreen
{
}
