// Stand-in for Mono.Android's Android.App.IntentFilterAttribute: a manifest intent filter of a component.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string[] DataSchemes { get; set; }
		public string DataHost { get; set; }
		public string DataMimeType { get; set; }
		public string DataPathPattern { get; set; }
		public int Priority { get; set; }
		public bool AutoVerify { get; set; }
	}
}
