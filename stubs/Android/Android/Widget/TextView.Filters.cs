// Stand-in for Mono.Android's Android.Widget.TextView (the input filters Ralmetra.Mobile.Dialogs.Android's input dialog sets): each text put
// into the view passes its filters first, in their order.
using Android.Text;

namespace Android.Widget
{
	public partial class TextView
	{
		IInputFilter[] _filters = new IInputFilter[0];

		public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];

		string Filtered(string text, string old)
		{
			foreach (var filter in _filters)
			{
				var replaced = filter.FilterFormatted(new SpannedString(text), 0, text.Length, new SpannedString(old), 0, old.Length);
				if (replaced != null)
				{
					text = replaced.ToString();
				}
			}

			return text;
		}
	}
}
