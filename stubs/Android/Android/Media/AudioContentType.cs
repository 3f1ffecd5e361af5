// Stand-in for Mono.Android's Android.Media.AudioContentType.
namespace Android.Media
{
	public enum AudioContentType
	{
		Unknown = 0,
		Speech = 1,
		Music = 2,
		Movie = 3,
		Sonification = 4,
	}
}
