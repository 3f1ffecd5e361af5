// Stand-in for Mono.Android's Android.Views.IMenuItem (more members): order, title and checked state.
namespace Android.Views
{
	public partial interface IMenuItem
	{
		int Order { get; }
		string TitleFormatted { get; }
		bool IsChecked { get; }
		IMenuItem SetChecked(bool @checked);
	}
}
