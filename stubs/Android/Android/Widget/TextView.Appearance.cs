// Stand-in for Mono.Android's Android.Widget.TextView (the older app's members): a text appearance style (kept; its
// values are not read) and the paint flags of the text (underline, strike-through).
using Android.Content;
using Android.Graphics;

namespace Android.Widget
{
	public partial class TextView
	{
		public int TextAppearance { get; private set; }

		public void SetTextAppearance(Context context, int resId) => TextAppearance = resId;

		public void SetTextAppearance(int resId) => TextAppearance = resId;

		public PaintFlags PaintFlags
		{
			get => Paint.Flags;
			set => Paint.Flags = value;
		}
	}
}
