// Stand-in for Mono.Android's Android.Content.ContentProviderAttribute: the manifest entry of a provider.
using System;

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }

		public string[] Authorities { get; }
		public bool Exported { get; set; }
		public int InitOrder { get; set; }
		public bool GrantUriPermissions { get; set; }
		public string Name { get; set; }
	}
}
