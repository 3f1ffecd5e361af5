// Stand-in for Mono.Android's Android.Webkit.WebResourceResponse: a response a client gives for a request.
using System.IO;
using System.Text;

namespace Android.Webkit
{
	public partial class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
			MimeType = mimeType;
			Encoding = encoding;
			Data = data;
		}

		public string MimeType { get; set; }
		public string Encoding { get; set; }
		public Stream Data { get; set; }

		internal string ReadAll()
		{
			if (Data == null)
				return null;
			using (var reader = new StreamReader(Data, System.Text.Encoding.GetEncoding(Encoding ?? "UTF-8")))
				return reader.ReadToEnd();
		}
	}
}
