/*
 * Exposes an optional view wrapper for a left-to-play view, which may be absent.
 */
using Ralmetra.Controls;
using Optional;

namespace Ralmetra.Player
{
    public interface IPlayerOnBoardingTarget
    {
        Option<IViewWrapper> LeftToPlayView
        {
            get;
        }
    }
}
