/*
 * Exposes the search bar view wrapper as an Option, so it may be absent.
 */
using Ralmetra.Controls;
using Optional;

namespace Ralmetra.Search
{
    public interface ISearchOnBoardingTarget
    {
        Option<IViewWrapper> SearchBarView
        {
            get;
        }
    }
}
