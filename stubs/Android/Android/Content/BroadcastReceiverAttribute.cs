// Stand-in for Mono.Android's Android.Content.BroadcastReceiverAttribute: the manifest entry of a receiver.
using System;

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public string Permission { get; set; }
	}
}
