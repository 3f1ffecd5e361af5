// Stand-in for Mono.Android's Android.Views.KeyEventActions (values as Android's).

namespace Android.Views
{
	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
		Multiple = 2,
	}
}
