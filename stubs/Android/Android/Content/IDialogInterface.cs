// Stand-in for Mono.Android's Android.Content.IDialogInterface: a dialog as its button listeners see it.
namespace Android.Content
{
	public interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}
}
