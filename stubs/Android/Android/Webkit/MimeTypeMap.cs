// Stand-in for Mono.Android's Android.Webkit.MimeTypeMap: file extensions of URLs and their MIME types.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
	public partial class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> Types = new Dictionary<string, string>
		{
			["epub"] = "application/epub+zip",
			["pdf"] = "application/pdf",
			["zip"] = "application/zip",
			["mp3"] = "audio/mpeg",
			["m4a"] = "audio/mp4",
			["mp4"] = "video/mp4",
			["jpg"] = "image/jpeg",
			["jpeg"] = "image/jpeg",
			["png"] = "image/png",
			["gif"] = "image/gif",
			["html"] = "text/html",
			["htm"] = "text/html",
			["txt"] = "text/plain",
			["css"] = "text/css",
			["js"] = "application/javascript",
			["json"] = "application/json",
		};

		MimeTypeMap() { }

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		/// <summary>As Android's: the extension of the URL's last path part (query and fragment dropped),
		/// empty when it has none or holds characters outside Android's allowed set.</summary>
		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return string.Empty;
			var fragment = url.LastIndexOf('#');
			if (fragment > 0)
				url = url.Substring(0, fragment);
			var query = url.LastIndexOf('?');
			if (query > 0)
				url = url.Substring(0, query);
			var slash = url.LastIndexOf('/');
			var filename = slash >= 0 ? url.Substring(slash + 1) : url;
			if (filename.Length > 0 && Regex.IsMatch(filename, @"^[a-zA-Z_0-9\.\-\(\)\%]+$"))
			{
				var dot = filename.LastIndexOf('.');
				if (dot >= 0)
					return filename.Substring(dot + 1);
			}
			return string.Empty;
		}

		public string GetMimeTypeFromExtension(string extension) =>
			extension != null && Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;

		public bool HasExtension(string extension) => extension != null && Types.ContainsKey(extension.ToLowerInvariant());
	}
}
