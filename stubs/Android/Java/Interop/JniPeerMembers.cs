// Stand-in for Java.Interop's JniPeerMembers: the Java class behind a binding type and its constructors,
// methods and static fields, called through JNIEnv. JNIEnv's classes are the stand-in .NET types of the
// same name; a binding whose Java class has no stand-in (its Java library is not in this process) gets
// ClassNotFoundException, as Java does for a class that is not on the class path.
using System;
using Android.Runtime;

namespace Java.Interop
{
	public partial class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			JniPeerType = new JniType(jniPeerTypeName);
			ManagedPeerType = managedPeerType;
			InstanceMethods = new JniInstanceMethods(this);
			StaticMethods = new JniStaticMethods(this);
			StaticFields = new JniStaticFields(this);
		}

		public JniType JniPeerType { get; }

		public Type ManagedPeerType { get; }

		public JniInstanceMethods InstanceMethods { get; }

		public JniStaticMethods StaticMethods { get; }

		public JniStaticFields StaticFields { get; }

		/// <summary>The class to call: the stand-in of the Java class, never the binding type itself.</summary>
		IntPtr PeerClass() => JNIEnv.FindPeerClass(JniPeerType.Name, ManagedPeerType);

		unsafe object Invoke(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
			=> JNIEnv.CallEncodedMember(PeerClass(), encodedMember, self?.Handle ?? IntPtr.Zero, parameters);

		public sealed class JniInstanceMethods
		{
			readonly JniPeerMembers _members;

			internal JniInstanceMethods(JniPeerMembers members) { _members = members; }

			/// <summary>Creates the Java object (the stand-in of the class) with the constructor of this signature.</summary>
			public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
				=> new JniObjectReference(JNIEnv.CreateEncodedInstance(_members.PeerClass(), constructorSignature, parameters));

			/// <summary>The stand-in object was wholly made by StartCreateInstance: nothing is left to run.</summary>
			public unsafe void FinishCreateInstance(string constructorSignature, IJavaObject self, JniArgumentValue* parameters) { }

			public unsafe JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
				=> new JniObjectReference(JNIEnv.HandleOfResult(_members.Invoke(encodedMember, self, parameters)));

			public unsafe JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
				=> InvokeVirtualObjectMethod(encodedMember, self, parameters);

			public unsafe void InvokeVirtualVoidMethod(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
				=> _members.Invoke(encodedMember, self, parameters);

			public unsafe bool InvokeVirtualBooleanMethod(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
				=> (bool)_members.Invoke(encodedMember, self, parameters);

			public unsafe long InvokeVirtualInt64Method(string encodedMember, IJavaObject self, JniArgumentValue* parameters)
				=> Convert.ToInt64(_members.Invoke(encodedMember, self, parameters));
		}

		public sealed class JniStaticMethods
		{
			readonly JniPeerMembers _members;

			internal JniStaticMethods(JniPeerMembers members) { _members = members; }

			public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters)
				=> new JniObjectReference(JNIEnv.HandleOfResult(_members.Invoke(encodedMember, null, parameters)));
		}

		public sealed class JniStaticFields
		{
			readonly JniPeerMembers _members;

			internal JniStaticFields(JniPeerMembers members) { _members = members; }

			/// <summary>The static field "NAME.Lsignature;" of the class.</summary>
			public JniObjectReference GetObjectValue(string encodedMember)
				=> new JniObjectReference(JNIEnv.GetStaticFieldHandle(_members.PeerClass(), encodedMember.Substring(0, encodedMember.IndexOf('.'))));
		}
	}
}
