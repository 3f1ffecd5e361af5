// Stand-in for Java.Interop's JniType: a Java class by its JNI name, looked up (once, when first asked)
// as JNIEnv finds classes: the stand-in .NET type of that name.
using System;
using Android.Runtime;

namespace Java.Interop
{
	public sealed class JniType
	{
		readonly Lazy<JniObjectReference> _peerReference;

		public JniType(string classname)
		{
			Name = classname;
			_peerReference = new Lazy<JniObjectReference>(() => new JniObjectReference(JNIEnv.FindClass(classname)));
		}

		public string Name { get; }

		public JniObjectReference PeerReference => _peerReference.Value;
	}
}
