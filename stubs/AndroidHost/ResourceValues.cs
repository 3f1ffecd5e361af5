// Stand-in for Android's resource table: the values the app's Resources/values/*.xml give (bool,
// integer, color, string, dimen), set for the ids of the app's Resource class as aapt would, and
// the names of those ids, which Resources.GetIdentifier finds.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AndroidHost
{
	internal static class ResourceValues
	{
		public static void Register(Assembly app)
		{
			var resources = Path.Combine(Path.GetDirectoryName(app.Location) ?? ".", "Resources");
			var folder = Path.Combine(resources, "values");
			var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
			RegisterLayoutRoots(app, resource, Path.Combine(resources, "layout"));
			if (resource == null || !Directory.Exists(folder))
				return;
			foreach (var element in Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()))
			{
				var (typeName, value) = Parse(element.Name.LocalName, element.Value.Trim());
				var id = resource.GetNestedType(typeName)?.GetField((string)element.Attribute("name"));
				if (id != null)
					Android.Content.Res.Resources.SetValue((int)id.GetValue(null), value);
			}
		}

		/// <summary>
		/// Each id of the app's Resource class by its type and name in the app's package (the nested
		/// class Id as "id", Layout as "layout", Dimension as "dimen"...); the styleable attribute
		/// indexes are no ids.
		/// </summary>
		public static void RegisterIdentifiers(Assembly app, string package)
		{
			var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
			foreach (var type in resource?.GetNestedTypes().Where(t => t.Name != "Styleable") ?? Enumerable.Empty<Type>())
			{
				var typeName = type.Name switch
				{
					"Attribute" => "attr",
					"Animation" => "anim",
					"Boolean" => "bool",
					"Dimension" => "dimen",
					_ => type.Name.ToLowerInvariant()
				};
				foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					Android.Content.Res.Resources.SetIdentifier(typeName, field.Name, package, (int)field.GetValue(null));
			}
		}

		/// <summary>
		/// The root view type each of the app's layout files names (Resources/layout/*.xml), so an
		/// inflated layout's views get the layout parameters of that root: a framework view by its
		/// name, another (a library's or the app's own) by its full class name.
		/// </summary>
		private static void RegisterLayoutRoots(Assembly app, Type resource, string folder)
		{
			if (resource == null || !Directory.Exists(folder))
				return;
			var views = typeof(Android.Views.View).Assembly;
			foreach (var file in Directory.GetFiles(folder, "*.xml"))
			{
				var id = resource.GetNestedType("Layout")?.GetField(Path.GetFileNameWithoutExtension(file));
				var name = XDocument.Load(file).Root.Name.LocalName;
				var type = name.Contains('.')
					? new[] { app }.Concat(app.GetReferencedAssemblies().Select(Assembly.Load))
						.Select(assembly => assembly.GetType(name, false, true)).FirstOrDefault(t => t != null)
					: views.GetType("Android.Widget." + name) ?? views.GetType("Android.Views." + name);
				if (id != null && type != null)
					Android.Views.LayoutInflater.RegisterLayoutRoot((int)id.GetValue(null), context => (Android.Views.View)Activator.CreateInstance(type, context));
			}
		}

		private static (string TypeName, object Value) Parse(string kind, string text) => kind switch
		{
			"bool" => ("Boolean", bool.Parse(text)),
			"integer" => ("Integer", int.Parse(text, CultureInfo.InvariantCulture)),
			"color" => ("Color", unchecked((int)uint.Parse(text.TrimStart('#').PadLeft(8, 'F'), NumberStyles.HexNumber))),
			"dimen" => ("Dimension", (int)float.Parse(text.TrimEnd('d', 'p', 'x', 's'), CultureInfo.InvariantCulture)),
			_ => ("String", text)
		};
	}
}
