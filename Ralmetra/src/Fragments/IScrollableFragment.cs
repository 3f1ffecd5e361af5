/*
 * Lets callers scroll a fragment up or down without passing an amount.
 */
namespace Ralmetra.Fragments
{
    internal interface IScrollableFragment
    {
        void ScrollUp();

        void ScrollDown();
    }
}
