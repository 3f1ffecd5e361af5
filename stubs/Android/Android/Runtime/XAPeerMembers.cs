// Stand-in for Mono.Android's Android.Runtime.XAPeerMembers: the peer members that Xamarin.Android's
// generated bindings make for their Java classes.
using System;
using Java.Interop;

namespace Android.Runtime
{
	public class XAPeerMembers : JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}
}
