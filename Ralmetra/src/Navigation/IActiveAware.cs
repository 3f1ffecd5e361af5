/*
 * Callbacks for when an object becomes active or inactive.
 */
namespace Ralmetra.Navigation
{
    public interface IActiveAware
    {
        void OnBecomeActive();

        void OnBecomeInactive();
    }
}
