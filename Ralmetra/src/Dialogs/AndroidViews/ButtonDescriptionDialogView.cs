using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs.Android;
using Ralmetra.Mobile.UI;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Dialogs
{
    /// <summary>
    /// A button with its description for each option, over a check box shown only with a text: a tapped
    /// button gives its index and the box's state; cancelling gives Cancelled.
    /// </summary>
    public class ButtonDescriptionDialogView : CustomDialogView<ButtonsDescriptionsDialogResult>
    {
        private readonly CheckBox _checkBox;

        public ButtonDescriptionDialogView(IBaseActivity baseActivity, IEnumerable<ButtonOptionItem> items, string checkboxText)
            : base(baseActivity, Resource.Layout.Layout_ButtonsDescriptionsDialogFragment)
        {
            _checkBox = NativeView.FindViewById<CheckBox>(Resource.Id.CheckBox);
            _checkBox.Text = checkboxText;
            _checkBox.Visibility = checkboxText == null ? ViewStates.Gone : ViewStates.Visible;

            var itemsLayout = NativeView.FindViewById<LinearLayout>(Resource.Id.Items);
            foreach (var (item, index) in items.Select((item, index) => (item, index)))
            {
                var itemView = baseActivity.Activity.LayoutInflater.Inflate(Resource.Layout.Layout_ButtonDescriptionItem, itemsLayout, false);
                var button = itemView.FindViewById<global::Android.Widget.Button>(Resource.Id.Button);
                button.Text = item.Title;
                itemView.FindViewById<TextView>(Resource.Id.Description).Text = item.Description;
                button.Click += (sender, e) => NotifyResult(new ButtonsDescriptionsDialogResult(false, index, _checkBox.Checked));
                itemsLayout.AddView(itemView);
            }
        }

        public override void Cancel() => NotifyResult(new ButtonsDescriptionsDialogResult(true, -1, _checkBox.Checked));
    }
}
