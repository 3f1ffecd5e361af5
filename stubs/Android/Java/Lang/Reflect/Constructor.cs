// Stand-in for Mono.Android's Java.Lang.Reflect.Constructor: a .NET constructor.
using System.Linq;
using System.Reflection;

namespace Java.Lang.Reflect
{
	public sealed partial class Constructor : Java.Lang.Object
	{
		readonly ConstructorInfo _constructor;

		internal Constructor(ConstructorInfo constructor) { _constructor = constructor; }

		public Java.Lang.Object NewInstance(params Java.Lang.Object[] initargs)
		{
			var parameters = _constructor.GetParameters();
			var args = parameters.Select((p, i) => JavaConvert.FromJava(i < initargs.Length ? initargs[i] : null, p.ParameterType)).ToArray();
			return JavaConvert.ToJava(_constructor.Invoke(args));
		}
	}
}
