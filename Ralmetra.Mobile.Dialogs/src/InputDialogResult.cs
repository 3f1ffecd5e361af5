/*
 * Holds how an input dialog closed together with the entered text.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public class InputDialogResult
	{
		public DialogResult DialogAction { get; }
		public string Result { get; }

		/// <summary>
		/// Any close other than Positive counts as no result, even when text is present.
		/// </summary>
		public bool HasResult => DialogAction == DialogResult.Positive && Result != null;

		public InputDialogResult(DialogResult dialogAction, string result)
		{
			DialogAction = dialogAction;
			Result = result;
		}
	}
}
