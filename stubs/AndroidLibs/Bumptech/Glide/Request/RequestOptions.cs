// Stand-in for Xamarin.Android.Glide's Bumptech.Glide.Request.RequestOptions: the placeholder and error
// images, the size override and whether to crop to a circle.
namespace Bumptech.Glide.Request
{
	public partial class RequestOptions : Java.Lang.Object
	{
		public int PlaceholderId { get; private set; }
		public int ErrorId { get; private set; }
		public int OverrideWidth { get; private set; } = -1;
		public int OverrideHeight { get; private set; } = -1;
		public bool IsCircleCrop { get; private set; }

		public static RequestOptions CircleCropTransform() => new RequestOptions { IsCircleCrop = true };

		public RequestOptions Placeholder(int resourceId)
		{
			PlaceholderId = resourceId;
			return this;
		}

		public RequestOptions Error(int resourceId)
		{
			ErrorId = resourceId;
			return this;
		}

		public RequestOptions Override(int width, int height)
		{
			OverrideWidth = width;
			OverrideHeight = height;
			return this;
		}

		public RequestOptions Override(int size) => Override(size, size);

		/// <summary>These options with what the other sets taking over.</summary>
		internal RequestOptions Merge(RequestOptions other) => new RequestOptions
		{
			PlaceholderId = other.PlaceholderId != 0 ? other.PlaceholderId : PlaceholderId,
			ErrorId = other.ErrorId != 0 ? other.ErrorId : ErrorId,
			OverrideWidth = other.OverrideWidth != -1 ? other.OverrideWidth : OverrideWidth,
			OverrideHeight = other.OverrideHeight != -1 ? other.OverrideHeight : OverrideHeight,
			IsCircleCrop = other.IsCircleCrop || IsCircleCrop,
		};
	}
}
