/*
 * Four outcome kinds, numbered zero to three, for an e-ink action.
 */
namespace Ralmetra.Android.Eink
{
    internal enum ActionResult
    {
        VIEW = 0,
        POPUP = 1,
        ERROR = 2,
        TEXT = 3,
    }
}
