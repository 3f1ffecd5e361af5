using Android.Widget;

namespace Ralmetra.Helpers.Adapters
{
	/// <summary>
	/// The audiobook contents list's adapter (AudioTocItemAdapter), as the contents screen resolves it and shows it
	/// in its list.
	/// </summary>
	public interface IAudioTocItemAdapter : IListAdapter
	{
	}
}
