using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// A list of items to pick one from, with an optional cancel button: the result is the item
    /// picked (positive) or none (negative).
    /// </summary>
    public class ListDialogFragment<T> : ResultDialogFragment<DialogListResult<T>> where T : DialogListItem
    {
        private List<T> _items;
        private string _cancelOption;
        private string _title;
        private bool _cancelable;

        public static ListDialogFragment<T> NewInstance(IEnumerable<T> listItems, string cancelOption, string title, bool cancelable) =>
            new ListDialogFragment<T> { _items = listItems.ToList(), _cancelOption = cancelOption, _title = title, _cancelable = cancelable };

        protected override AlertDialog.Builder Build(AlertDialog.Builder builder) =>
            Buttons(builder.SetTitle(_title).SetItems(_items.Select(item => item.Content).ToArray(), this).SetCancelable(_cancelable), null, _cancelOption);

        public override void OnClick(global::Android.Content.IDialogInterface dialog, int which) => SetResult(
            which >= 0 ? new DialogListResult<T>(DialogResult.Positive, _items[which]) : new DialogListResult<T>(ButtonResult(which), null));
    }
}
