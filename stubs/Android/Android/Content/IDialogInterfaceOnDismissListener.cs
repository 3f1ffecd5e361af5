// Stand-in for Mono.Android's Android.Content.IDialogInterfaceOnDismissListener: told when a dialog is dismissed.
namespace Android.Content
{
	public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
	{
		void OnDismiss(IDialogInterface dialog);
	}
}
