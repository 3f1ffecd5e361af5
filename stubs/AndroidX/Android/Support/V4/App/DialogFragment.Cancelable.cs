// Stand-in for the Support Library's Android.Support.V4.App.DialogFragment (the older app's members): whether its
// dialog can be cancelled (set on the dialog it makes).
namespace Android.Support.V4.App
{
	public partial class DialogFragment
	{
		bool _cancelable = true;

		public bool Cancelable
		{
			get => Dialog?.Cancelable ?? _cancelable;
			set
			{
				_cancelable = value;
				Dialog?.SetCancelable(value);
			}
		}
	}
}
