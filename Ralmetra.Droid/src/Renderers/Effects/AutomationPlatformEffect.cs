/*
 * On attach, gives the native control, or the container when there is no control, an Android view
 * id converted from the element's Automation UI id; detaching leaves that id in place.
 */
using Ralmetra.Controls.Effects;
using Ralmetra.Droid.Extensions;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class AutomationPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            UpdateViewId();
        }

        private void UpdateViewId()
        {
            var id = Ralmetra.Controls.Effects.Automation.GetUiId(Element);

            var view = Control ?? Container;

            view.Id = id.ToAndroid();
        }

        protected override void OnDetached()
        {
        }
    }
}
