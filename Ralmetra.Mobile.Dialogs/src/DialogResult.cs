/*
 * Names the ways a dialog can end, numbered from one, so zero matches none.
 */
namespace Ralmetra.Mobile.Dialogs
{
	public enum DialogResult
	{
		Positive=1,
		Neutral=2,
		Negative=3,
		Error=4
	}
}
