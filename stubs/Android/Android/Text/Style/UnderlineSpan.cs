// Stand-in for Mono.Android's Android.Text.Style.UnderlineSpan: marks a range of text as underlined.
namespace Android.Text.Style
{
	public partial class UnderlineSpan : CharacterStyle
	{
	}
}
