// Stand-in for Mono.Android's Android.App.ApplicationAttribute: the manifest entry of the application.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool AllowBackup { get; set; }
		public bool LargeHeap { get; set; }
		public bool ResizeableActivity { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool Debuggable { get; set; }
	}
}
