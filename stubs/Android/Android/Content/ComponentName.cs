// Stand-in for Mono.Android's Android.Content.ComponentName: package and class of a component.
using System;

namespace Android.Content
{
	public partial class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className)
		{
			PackageName = packageName;
			ClassName = className;
		}

		public ComponentName(Context packageContext, Type type)
		{
			PackageName = packageContext?.PackageName;
			ClassName = type.FullName;
			Type = type;
		}

		public string PackageName { get; }
		public string ClassName { get; }

		/// <summary>The component's .NET class when the name was made from one.</summary>
		public Type Type { get; }

		public string FlattenToString() => PackageName + "/" + ClassName;

		public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
	}
}
