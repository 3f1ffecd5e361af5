/*
 * Try-style call that returns whether event handling could be turned off.
 */
namespace Ralmetra
{
    public interface IViewOnBoardingService
    {
        bool TryDisableHandlingEvent();
    }
}
