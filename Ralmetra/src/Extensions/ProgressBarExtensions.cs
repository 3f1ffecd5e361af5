using Android.Content.Res;
using Color = global::Android.Graphics.Color;
using ProgressBar = global::Android.Widget.ProgressBar;

namespace Ralmetra.Extensions
{
	/// <summary>
	/// The reading-progress bar under a cover (shelf, catalogue, product page): green for a book marked as read,
	/// blue while it is being read.
	/// </summary>
	public static class ProgressBarExtensions
	{
		private static readonly Color ReadColor = Color.Rgb(0x4c, 0xaf, 0x50);
		private static readonly Color ReadingColor = Color.Rgb(0x3f, 0x8f, 0xd2);

		public static void SetReadingProgressBarColor(this ProgressBar progressBar, bool markedAsRead)
		{
			progressBar.ProgressTintList = ColorStateList.ValueOf(markedAsRead ? ReadColor : ReadingColor);
		}
	}
}
