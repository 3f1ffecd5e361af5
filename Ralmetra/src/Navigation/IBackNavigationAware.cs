namespace Ralmetra.Navigation
{
    /// <summary>
    /// It allows for handling back navigation by VMs.
    /// </summary>
    public interface IBackNavigationAware
    {
        /// <summary>
        /// Returning true consumes the back press.
        /// </summary>
        bool OnBackButtonPressed();
    }
}
