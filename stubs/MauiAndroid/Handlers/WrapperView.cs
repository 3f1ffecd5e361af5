// Stand-in for the net-android shape of MAUI's Microsoft.Maui.Platform.WrapperView: the view group a
// handler puts around its platform view (its container view); while InputTransparent, touches pass
// through it to the views behind. Global namespace: see ViewHandler.cs.
using Android.Content;
using Android.Views;

public class WrapperView : ViewGroup
{
	public WrapperView(Context context) : base(context)
	{
	}

	public bool InputTransparent { get; set; }

	public override bool DispatchTouchEvent(MotionEvent e) => !InputTransparent && base.DispatchTouchEvent(e);

	protected override void OnLayout(bool changed, int l, int t, int r, int b)
	{
		for (var i = 0; i < ChildCount; i++)
			GetChildAt(i).Layout(0, 0, r - l, b - t);
	}
}
