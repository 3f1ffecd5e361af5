// Stand-in for AFollestad's MaterialDialogs DialogAction: the dialog's three buttons.
namespace AFollestad.MaterialDialogs
{
	public enum DialogAction
	{
		Positive,
		Neutral,
		Negative,
	}
}
