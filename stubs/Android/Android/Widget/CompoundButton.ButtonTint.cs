// Stand-in for Mono.Android's Android.Widget.CompoundButton (more members): the tint of its button (box or switch).
namespace Android.Widget
{
	public abstract partial class CompoundButton
	{
		public Android.Content.Res.ColorStateList ButtonTintList { get; set; }
	}
}
