/*
 * Screen contract with one call for appearing and one for disappearing.
 */
namespace Ralmetra.Controls;

public interface IParallaxScreen
{
    void OnAppear();

    void OnDisappear();
}
