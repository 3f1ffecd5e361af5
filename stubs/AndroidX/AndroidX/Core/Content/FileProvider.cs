// Stand-in for Xamarin.AndroidX.Core's AndroidX.Core.Content.FileProvider: a content uri of the app's
// provider for a file of this machine (the file's absolute path under the provider's "root" path).
using Android.Content;

namespace AndroidX.Core.Content
{
	public partial class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
			=> new Android.Net.Uri.Builder().Scheme("content").Authority(authority).Path("/root" + file.AbsolutePath).Build();
	}
}
