/*
 * Gives a dialog its content view by inflating a layout resource with the activity's layout
 * inflater. It throws a NullReferenceException if the activity or its inflater is missing. The
 * inflated view is then exposed both as an untyped object and as an Android view.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Mobile.UI;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public class AndroidDialogView : IDialogView
    {
        public AndroidDialogView(IBaseActivity baseActivity, int layoutResourceId)
        {
            if (baseActivity.Activity == null)
            {
                throw new NullReferenceException("Activity can not be null");
            }

            var layoutInflater = baseActivity.Activity?.LayoutInflater;
            if (layoutInflater == null)
            {
                throw new NullReferenceException("LayoutInflater can not be null");
            }

            // Passing null as the root inflates the layout without attaching it to any parent view
            // group, so the dialog can attach it later.
            NativeView = layoutInflater.Inflate(layoutResourceId, null);
        }

        public object View => NativeView;
        public View NativeView { get; }
    }
}
