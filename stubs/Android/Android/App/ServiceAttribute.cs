// Stand-in for Mono.Android's Android.App.ServiceAttribute: the manifest entry of a service.
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; }
		public string Label { get; set; }
		public string Permission { get; set; }
		public bool StopWithTask { get; set; }
		public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
	}
}
