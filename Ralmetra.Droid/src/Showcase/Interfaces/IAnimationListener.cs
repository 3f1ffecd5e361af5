namespace Ralmetra.Droid.Showcase.Interfaces
{
    /// <summary>
    /// Told when a hint has appeared, has gone, and when it was taken off its screen.
    /// </summary>
    public interface IAnimationListener
    {
        void OnEnterAnimationEnd();
        void OnExitAnimationEnd();
        void OnReset();
    }
}
