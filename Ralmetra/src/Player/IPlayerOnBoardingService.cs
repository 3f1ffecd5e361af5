namespace Ralmetra.Player
{
    /// <summary>
    /// The player's onboarding hint; TryDisableHandlingEvent answers a back press (false while a
    /// hint was showing and is now hidden).
    /// </summary>
    public interface IPlayerOnBoardingService : IViewOnBoardingService, IDisposable
    {
    }
}
