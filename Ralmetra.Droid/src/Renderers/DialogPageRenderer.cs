/*
 * A popup page renderer that copies its accessibility settings down one level: once the base has
 * set its own content description, each direct child gets that description and the same focusable
 * flag.
 */
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;

namespace Ralmetra.Droid.Renderers
{
    public class DialogPageRenderer : PopupPageRenderer
    {
        public DialogPageRenderer(Context context) : base(context)
        {
        }

        protected override void SetContentDescription()
        {
            base.SetContentDescription();
            // Only direct children are updated; deeper descendants keep their own values.
            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                child.ContentDescription = ContentDescription;
                child.Focusable = Focusable;
            }
        }
    }
}
