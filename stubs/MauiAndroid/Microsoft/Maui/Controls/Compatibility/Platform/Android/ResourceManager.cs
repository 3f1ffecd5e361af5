// Stand-in for MAUI Compatibility's ResourceManager (net-android): finds a drawable by file name
// in the app's Resource.Drawable class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public static class ResourceManager
	{
		static Type _drawableClass;

		public static Drawable GetDrawable(Context context, string name)
		{
			var id = GetDrawableId(context, name);
			// The drawable of a resource id is the bitmap of its file.
			var bitmap = id == 0 ? null : BitmapFactory.DecodeResource(context.Resources, id);
			return bitmap == null ? null : new BitmapDrawable(bitmap);
		}

		static int GetDrawableId(Context context, string name)
		{
			if (string.IsNullOrEmpty(name) || context == null)
				return 0;

			_drawableClass ??= FindDrawableClass(context);
			var field = Path.GetFileNameWithoutExtension(name);
			var info = _drawableClass?.GetField(field, BindingFlags.Public | BindingFlags.Static)
				?? _drawableClass?.GetField(field.ToLowerInvariant(), BindingFlags.Public | BindingFlags.Static);
			return info?.GetValue(null) is int id ? id : 0;
		}

		// The Resource class of the app: the one in the assembly of the context's application.
		static Type FindDrawableClass(Context context)
		{
			var assembly = (context.ApplicationContext ?? context).GetType().Assembly;
			return assembly.GetTypes().FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
		}
	}
}
