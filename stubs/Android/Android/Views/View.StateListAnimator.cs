// Stand-in for Mono.Android's Android.Views.View (more members): the state list animator it keeps.
namespace Android.Views
{
	public partial class View
	{
		public Android.Animation.StateListAnimator StateListAnimator { get; set; }
	}
}
