// Stand-in for Mono.Android's Java.Interop.ExportAttribute: a method made callable from Java by name
// (UI tests call the app's back doors this way).
using System;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed partial class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }

		public string Name { get; }
		public string SuperArgumentsString { get; set; }
		public Type[] Throws { get; set; }
	}
}
