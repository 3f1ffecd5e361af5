/*
 * Lets code read whether a view is visible, but not set it.
 */
namespace Ralmetra.Controls
{
    public interface IView
    {
        bool IsVisible { get; }
    }
}
