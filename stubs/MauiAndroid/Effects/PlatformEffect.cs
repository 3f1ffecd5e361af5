// Stand-in for the net-android shape of MAUI's Microsoft.Maui.Controls.Platform.PlatformEffect: an
// effect on one of the app's (MAUI) elements whose container and control are that element's
// Android views (the net10.0 class keeps them as plain objects). Declared in the global namespace
// so that, in the head's effects, it stands before the classes of the same name that
// `using Microsoft.Maui.Controls.Platform` (or the Forms backend's namespace) brings.
using Android.Views;

public abstract class PlatformEffect : Microsoft.Maui.Controls.Platform.PlatformEffect
{
	public new ViewGroup Container => base.Container as ViewGroup;

	public new View Control => base.Control as View;
}
