// Stand-in for Mono.Android's Xamarin.Android.Net.AndroidClientHandler: Android's HTTP stack under
// HttpClient; here .NET's own handler does the work.
using System.Net.Http;

namespace Xamarin.Android.Net
{
	public class AndroidClientHandler : HttpClientHandler
	{
	}
}
