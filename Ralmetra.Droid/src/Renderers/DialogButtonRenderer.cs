/*
 * Styles a native Android button as a dialog button and relays its clicks to the element's
 * command. For each new element it makes the control clickable, single-line and all caps, sets the
 * dialog background and gives it a minimum width of 64 dp converted to pixels. Native clicks run
 * the command only when the element is a DialogButton. The click handler is removed when an old
 * element is replaced and added again for the new one.
 */
using System;
using Android.Content;
using Ralmetra.Controls;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DialogButtonRenderer : ButtonRenderer
    {
        private const int MinButtonWidth = 64;

        public DialogButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Microsoft.Maui.Controls.Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Removing the handler before it is added again below keeps a reused control from
                // running the command twice per click.
                Control.Click -= ControlOnClick;
            }

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                return;
            }

            Control.Clickable = true;
            Control.SetBackgroundResource(Resource.Drawable.dialog_button_backround);
            Control.SetMinimumWidth(Context.DpToPixels(MinButtonWidth));
            Control.SetMinWidth(Context.DpToPixels(MinButtonWidth));
            Control.SetSingleLine(true);

            Control.SetAllCaps(true);
            Control.Click += ControlOnClick;
        }

        private void ControlOnClick(object sender, EventArgs e)
        {
            if (Element is DialogButton dialogButton)
            {
                // The command gets a null parameter; nothing runs when the element is another
                // Button type or has no command.
                dialogButton.Command?.Execute(null);
            }
        }
    }
}
