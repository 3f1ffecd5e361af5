// Stand-in for Mono.Android's Android.Content.ClipData: a clip of labelled text.
namespace Android.Content
{
	public partial class ClipData : Java.Lang.Object
	{
		ClipData(string label, string text)
		{
			Label = label;
			Text = text;
		}

		public string Label { get; }

		/// <summary>The clip's text (Android: GetItemAt(0).Text).</summary>
		internal string Text { get; }

		public int ItemCount => 1;

		public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
	}
}
