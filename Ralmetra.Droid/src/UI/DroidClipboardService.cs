/*
 * Puts a string on the Android primary clipboard as a plain-text clip labelled "Text"; when the
 * clipboard service is null, the call does nothing.
 */
using Android.App;
using Android.Content;
using Ralmetra.Mobile.UI;
using Optional;

namespace Ralmetra.Droid.UI
{
    public class DroidClipboardService : IClipboardService
    {
        public void StoreText(string text)
        {
            var clipboard = (ClipboardManager)Application.Context.ApplicationContext.GetSystemService(global::Android.Content.Context.ClipboardService);
            clipboard
                .SomeNotNull()
                .MatchSome(clipboard => { clipboard.PrimaryClip = ClipData.NewPlainText("Text", text); });
        }
    }
}
