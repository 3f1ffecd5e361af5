using Android.Content;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// A settings page that the settings screen asks for its changes when it closes; the intent
    /// returned, if any, carries them back to the caller.
    /// </summary>
    public interface ISaveSettings
    {
        Intent GetChanges();
    }
}
