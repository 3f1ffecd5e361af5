/*
 * Declares a single action that starts rating the app.
 */
namespace Ralmetra.RateApp
{
    public interface IRateAppService
    {
        void RateApp();
    }
}
