using Android.Views;

namespace Ralmetra.Droid.Showcase.Interfaces
{
    /// <summary>
    /// Fills a hint's custom layout once it is inflated (and again when the hint is refreshed).
    /// </summary>
    public interface IOnViewInflateListener
    {
        void OnViewInflated(View view);
    }
}
