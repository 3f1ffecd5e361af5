namespace Ralmetra.Viewer
{
    /// <summary>
    /// The reader's onboarding hints; TryDisableHandlingEvent answers a back press (false while a
    /// hint was showing and is now hidden).
    /// </summary>
    public interface IViewerOnBoardingService : IViewOnBoardingService, IDisposable
    {
    }
}
