/*
 * Supplies a plain native Android View as the platform control for a Forms view; it is created
 * only when a new element arrives and no control exists yet.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DialogFrameRenderer : ViewRenderer
    {
        public DialogFrameRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            
            if (e.NewElement == null)
            {
                return;
            }
            
            if (Control != null)
            {
                return;
            }

            SetNativeControl(new View(Context));
        }
    }
}
