// Stand-in for AFollestad's MaterialDialogs SimpleList.MaterialSimpleListAdapter: the callback a simple list's row
// selection goes to (the older app lists its rows with its own adapter).
namespace AFollestad.MaterialDialogs.SimpleList
{
	public class MaterialSimpleListAdapter
	{
		public interface ICallback
		{
			void OnMaterialListItemSelected(MaterialDialog dialog, int index, MaterialSimpleListItem item);
		}
	}
}
