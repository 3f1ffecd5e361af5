// Stand-in for Mono.Android's Android.Views.Animations.AnimationUtils: an animation loaded from a
// resource keeps its id; as every animation here, it starts and ends when a view runs it.
using Android.Content;

namespace Android.Views.Animations
{
	public class AnimationUtils : Java.Lang.Object
	{
		public static Animation LoadAnimation(Context context, int id) => new ResourceAnimation(id);

		class ResourceAnimation : Animation
		{
			public ResourceAnimation(int resourceId) { ResourceId = resourceId; }

			public int ResourceId { get; }
		}
	}
}
