// Stand-in for Mono.Android's Android.Content.IDialogInterfaceOnClickListener: told which button of a dialog was
// pressed (DialogButtonType values: -1 positive, -2 negative, -3 neutral).
namespace Android.Content
{
	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}
}
