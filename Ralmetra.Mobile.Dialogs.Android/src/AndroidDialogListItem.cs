/*
 * Adds an optional Android icon resource ID to a dialog list item.
 */
using Android.Content;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public class AndroidDialogListItem<T> : DialogListItem<T>, IAndroidDialogListItem
    {
        public int? IconResource { get; set; }
    }
}
