// Stand-in for Mono.Android's Android.App.AlertDialog.Builder (the older app's members): whether the dialog can be
// cancelled, and its custom view.
namespace Android.App
{
	public partial class AlertDialog
	{
		public partial class Builder
		{
			public Builder SetCancelable(bool cancelable)
			{
				_dialog.SetCancelable(cancelable);
				return this;
			}

			public Builder SetView(Android.Views.View view)
			{
				_dialog.SetContentView(view);
				return this;
			}
		}
	}
}
