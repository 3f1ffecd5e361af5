// Stand-in for Mono.Android's Java.Interop.JavaObjectExtensions: JavaCast gives the object as the
// asked type (here every peer is already its .NET object).
namespace Java.Interop
{
	public static partial class JavaObjectExtensions
	{
		public static TResult JavaCast<TResult>(this Android.Runtime.IJavaObject instance) where TResult : class, Android.Runtime.IJavaObject
			=> Android.Runtime.Extensions.JavaCast<TResult>(instance);
	}
}
