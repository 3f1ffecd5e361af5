// Stand-in for Mono.Android's Android.Views.View (more members): haptic feedback, which a view
// performs while its haptic feedback is enabled (no device here vibrates), and the resources of its
// context.
namespace Android.Views
{
	public partial class View
	{
		public Android.Content.Res.Resources Resources => Context?.Resources;

		public bool PerformHapticFeedback(FeedbackConstants feedbackConstant) => HapticFeedbackEnabled;
	}
}
