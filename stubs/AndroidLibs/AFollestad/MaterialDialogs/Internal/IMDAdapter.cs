// Stand-in for AFollestad's MaterialDialogs Internal.IMDAdapter: a list adapter that is told the dialog it lists in.
namespace AFollestad.MaterialDialogs.Internal
{
	public interface IMDAdapter
	{
		void SetDialog(MaterialDialog dialog);
	}
}
