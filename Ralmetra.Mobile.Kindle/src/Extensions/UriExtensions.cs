using System.IO;
using System.Text;
using Android.App;
using Uri = Android.Net.Uri;

namespace Ralmetra.Mobile.Kindle.Extensions
{
	/// <summary>
	/// Reads and writes a document's whole content through the application's content resolver;
	/// writing replaces what was there.
	/// </summary>
	public static class UriExtensions
	{
		public static void WriteContent(this Uri uri, Stream dataStream)
		{
			using var output = Application.Context.ContentResolver.OpenOutputStream(uri);
			dataStream.CopyTo(output);
		}

		public static void WriteContent(this Uri uri, string content)
		{
			using var output = Application.Context.ContentResolver.OpenOutputStream(uri);
			var bytes = Encoding.UTF8.GetBytes(content);
			output.Write(bytes, 0, bytes.Length);
		}

		public static string ReadContentAsString(this Uri uri)
		{
			using var input = Application.Context.ContentResolver.OpenInputStream(uri);
			using var reader = new StreamReader(input, Encoding.UTF8);
			return reader.ReadToEnd();
		}
	}
}
