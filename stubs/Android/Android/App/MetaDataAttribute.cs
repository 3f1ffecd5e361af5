// Stand-in for Mono.Android's Android.App.MetaDataAttribute: a manifest meta-data entry.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }

		public string Name { get; }
		public string Value { get; set; }
		public string Resource { get; set; }
	}
}
