// Stand-in for Mono.Android's Java.Net.URLDecoder: form decoding ("+" is a space, %XX a byte).
using System.Text;

namespace Java.Net
{
	public partial class URLDecoder : Java.Lang.Object
	{
		public static string Decode(string s, string enc)
			=> s == null ? null : System.Web.HttpUtility.UrlDecode(s, Encoding.GetEncoding(enc));
	}
}
