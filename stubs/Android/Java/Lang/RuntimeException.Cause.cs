// Stand-in for Mono.Android's Java.Lang.RuntimeException (the older engine's constructor): a
// runtime exception wrapping its cause.
namespace Java.Lang
{
	public partial class RuntimeException
	{
		public RuntimeException(Throwable cause) : base(cause?.Message, cause) { }
	}
}
