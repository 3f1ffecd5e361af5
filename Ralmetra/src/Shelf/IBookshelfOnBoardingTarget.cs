/*
 * Exposes the filters button view wrapper as an Option, so it may be absent.
 */
using Ralmetra.Controls;
using Optional;

namespace Ralmetra.Shelf
{
    public interface IBookshelfOnBoardingTarget
    {
        Option<IViewWrapper> FiltersButtonView
        {
            get;
        }
    }
}
