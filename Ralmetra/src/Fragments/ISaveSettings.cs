using Android.Content;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// A settings page whose changes the settings screen collects when it closes.
    /// </summary>
    public interface ISaveSettings
    {
        /// <summary>
        /// Applies the page's changes and returns them as the screen's result data, or null when
        /// there is nothing to hand back.
        /// </summary>
        Intent GetChanges();
    }
}
