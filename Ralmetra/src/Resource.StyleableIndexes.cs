// The Styleable index ids of the older app's R class that its custom views read and that the designer
// pieces lack: each of these arrays in Resource.Styleable.Designer.cs holds one attribute, so its index is 0.
namespace Ralmetra
{
	public partial class Resource
	{
		public partial class Styleable
		{
			public const int AspectRatioImageView_aspectRatio = 0;
			public const int CatalogueListView_numColumns = 0;
			public const int CustomCheckBox_fontName = 0;
			public const int CustomTextView_fontName = 0;
		}
	}
}
