using Android.OS;
using Android.Views;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
    /// <summary>
    /// The sign-up screens' top bar: the activity wires its back button (BackButton).
    /// </summary>
    public class SignUpTopBar : BaseTopBarFragment
    {
        public ImageButton BackButton => View?.FindViewById<ImageButton>(Resource.Id.BackButton);

        protected virtual int LayoutId => Resource.Layout.Layout_SignUpTopBar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return InflateTopBar(inflater, container, LayoutId);
        }
    }
}
