// Stand-in for Xamarin.Forms.Platform.Android's ResourceManager: finds drawables by file name in
// the app's Resource class (set up by Forms.Init from the activity's assembly).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Xamarin.Forms.Platform.Android
{
	public static class ResourceManager
	{
		public static Type DrawableClass { get; set; }

		public static void Init(Assembly resourceAssembly)
		{
			DrawableClass = resourceAssembly?.GetTypes()
				.FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
		}

		public static int GetDrawableByName(string name) => IdFromTitle(name, DrawableClass);

		public static Drawable GetDrawable(Context context, string name)
		{
			var id = GetDrawableByName(name);
			// The drawable of a resource id is the bitmap of its file.
			var bitmap = id == 0 ? null : BitmapFactory.DecodeResource(context.Resources, id);
			return bitmap == null ? null : new BitmapDrawable(bitmap);
		}

		public static Bitmap GetBitmap(Resources resource, string name)
		{
			var id = GetDrawableByName(name);
			return id == 0 ? null : BitmapFactory.DecodeResource(resource, id);
		}

		internal static int IdFromTitle(string title, Type type)
		{
			if (string.IsNullOrEmpty(title) || type == null)
				return 0;
			var name = Path.GetFileNameWithoutExtension(title);
			var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static)
				?? type.GetField(name.ToLowerInvariant(), BindingFlags.Public | BindingFlags.Static);
			return field?.GetValue(null) is int id ? id : 0;
		}
	}
}
