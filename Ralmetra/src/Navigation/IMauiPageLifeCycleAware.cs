/*
 * Receives page appearing and disappearing callbacks from the MAUI page lifecycle.
 */
namespace Ralmetra.Navigation
{
    public interface IMauiPageLifeCycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
