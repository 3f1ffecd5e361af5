// Stand-in for Mono.Android's Android.Widget.TextView (the older app's members): text set with a buffer type (kept
// as the text; spans are not), and the padding around the text (no compound drawables here, so the view's padding).
namespace Android.Widget
{
	public partial class TextView
	{
		public int CompoundPaddingLeft => PaddingLeft;

		public int CompoundPaddingRight => PaddingRight;

		public void SetText(Java.Lang.ICharSequence text, BufferType type) => TextFormatted = text;

		public void SetText(string text, BufferType type) => SetText(text);

		public enum BufferType
		{
			Normal,
			Spannable,
			Editable,
		}
	}
}
