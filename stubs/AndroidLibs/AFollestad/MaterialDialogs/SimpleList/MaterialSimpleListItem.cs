// Stand-in for AFollestad's MaterialDialogs SimpleList.MaterialSimpleListItem: one row (its text) of a simple list.
using Android.Content;

namespace AFollestad.MaterialDialogs.SimpleList
{
	public class MaterialSimpleListItem : Java.Lang.Object
	{
		MaterialSimpleListItem(string content)
		{
			Content = content;
		}

		public string Content { get; }

		public class Builder : Java.Lang.Object
		{
			string _content;

			public Builder(Context context) { }

			public Builder Content(string content)
			{
				_content = content;
				return this;
			}

			public MaterialSimpleListItem Build() => new MaterialSimpleListItem(_content);
		}
	}
}
