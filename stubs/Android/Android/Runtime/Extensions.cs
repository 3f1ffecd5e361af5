// Stand-in for Mono.Android's Android.Runtime.Extensions: JavaCast gives the object as the asked
// type (here every peer is already its .NET object).
namespace Android.Runtime
{
	public static partial class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			if (instance == null)
			{
				return null;
			}

			return instance as TResult ?? throw new System.InvalidCastException($"Unable to convert instance of type '{instance.GetType()}' to type '{typeof(TResult)}'.");
		}
	}
}
