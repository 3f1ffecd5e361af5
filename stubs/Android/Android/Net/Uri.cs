// Stand-in for Mono.Android's Android.Net.Uri: an encoded URI string split into scheme, authority,
// path, query and fragment; the getters decode, ToString gives the encoded form back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Android.Net
{
	public partial class Uri : Java.Lang.Object, Android.OS.IParcelable, IComparable<Uri>
	{
		readonly string _text;

		Uri(string text)
		{
			_text = text;
			var rest = text;

			var hash = rest.IndexOf('#');
			if (hash >= 0)
			{
				EncodedFragment = rest.Substring(hash + 1);
				rest = rest.Substring(0, hash);
			}

			var colon = rest.IndexOf(':');
			var slash = rest.IndexOf('/');
			if (colon > 0 && (slash < 0 || colon < slash))
			{
				Scheme = rest.Substring(0, colon);
				rest = rest.Substring(colon + 1);
			}

			var question = rest.IndexOf('?');
			if (question >= 0)
			{
				EncodedQuery = rest.Substring(question + 1);
				rest = rest.Substring(0, question);
			}

			if (rest.StartsWith("//", StringComparison.Ordinal))
			{
				rest = rest.Substring(2);
				var pathStart = rest.IndexOf('/');
				EncodedAuthority = pathStart < 0 ? rest : rest.Substring(0, pathStart);
				rest = pathStart < 0 ? string.Empty : rest.Substring(pathStart);
			}

			EncodedPath = rest;
		}

		public static Uri Parse(string uriString) => uriString == null ? throw new ArgumentNullException(nameof(uriString)) : new Uri(uriString);

		public static Uri FromFile(Java.IO.File file) => new Builder().Scheme("file").Authority(string.Empty).Path(file.AbsolutePath).Build();

		public static Uri FromParts(string scheme, string ssp, string fragment)
			=> new Uri(scheme + ":" + Encode(ssp) + (fragment == null ? string.Empty : "#" + Encode(fragment)));

		public string Scheme { get; }
		public string EncodedAuthority { get; }
		public string EncodedPath { get; }
		public string EncodedQuery { get; }
		public string EncodedFragment { get; }

		public string Authority => Decode(EncodedAuthority);
		public string Host => Authority == null ? null : Authority.Split('@').Last().Split(':')[0];
		public string Path => Decode(EncodedPath);
		public string Query => Decode(EncodedQuery);
		public string Fragment => Decode(EncodedFragment);
		public string SchemeSpecificPart => Decode(_text.Substring(Scheme == null ? 0 : Scheme.Length + 1).Split('#')[0]);

		public IList<string> PathSegments => (EncodedPath ?? string.Empty)
			.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
			.Select(Decode)
			.ToList();

		public string LastPathSegment => PathSegments.LastOrDefault();

		public bool IsAbsolute => Scheme != null;
		public bool IsRelative => Scheme == null;

		public string GetQueryParameter(string key)
		{
			if (EncodedQuery == null)
			{
				return null;
			}

			foreach (var pair in EncodedQuery.Split('&'))
			{
				var equals = pair.IndexOf('=');
				var name = Decode(equals < 0 ? pair : pair.Substring(0, equals));
				if (name == key)
				{
					return equals < 0 ? string.Empty : Decode(pair.Substring(equals + 1).Replace('+', ' '));
				}
			}

			return null;
		}

		public ICollection<string> QueryParameterNames => EncodedQuery == null
			? new List<string>()
			: EncodedQuery.Split('&').Select(pair => Decode(pair.Split('=')[0])).Distinct().ToList();

		public Builder BuildUpon()
		{
			var builder = new Builder().Scheme(Scheme).EncodedAuthority(EncodedAuthority).EncodedPath(EncodedPath);
			builder.EncodedQuery(EncodedQuery);
			builder.EncodedFragment(EncodedFragment);
			return builder;
		}

		/// <summary>Percent-encodes all but letters, digits and "_-!.~'()*" (as Android's Uri.encode).</summary>
		public static string Encode(string s) => Encode(s, null);

		public static string Encode(string s, string allow)
		{
			if (s == null)
			{
				return null;
			}

			var result = new StringBuilder();
			foreach (var b in Encoding.UTF8.GetBytes(s))
			{
				var c = (char)b;
				if (b < 128 && (char.IsLetterOrDigit(c) || "_-!.~'()*".IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0)))
				{
					result.Append(c);
				}
				else
				{
					result.Append('%').Append(b.ToString("X2"));
				}
			}

			return result.ToString();
		}

		public static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);

		public override string ToString() => _text;

		public override bool Equals(object obj) => obj is Uri other && other._text == _text;

		public override int GetHashCode() => _text.GetHashCode();

		public int CompareTo(Uri other) => string.CompareOrdinal(_text, other?._text);

		public sealed partial class Builder : Java.Lang.Object
		{
			string _scheme;
			string _authority;
			string _path = string.Empty;
			string _query;
			string _fragment;

			public Builder Scheme(string scheme) { _scheme = scheme; return this; }
			public Builder Authority(string authority) { _authority = authority == null ? null : Encode(authority, "@:"); return this; }
			public Builder EncodedAuthority(string authority) { _authority = authority; return this; }
			public Builder Path(string path) { _path = path == null ? string.Empty : Encode(path, "/"); return this; }
			public Builder EncodedPath(string path) { _path = path ?? string.Empty; return this; }
			public Builder EncodedQuery(string query) { _query = query; return this; }
			public Builder EncodedFragment(string fragment) { _fragment = fragment; return this; }
			public Builder Fragment(string fragment) { _fragment = Encode(fragment); return this; }

			public Builder AppendPath(string newSegment) => AppendEncodedPath(Encode(newSegment));

			public Builder AppendEncodedPath(string newSegment)
			{
				_path = _path.EndsWith("/", StringComparison.Ordinal) || newSegment.StartsWith("/", StringComparison.Ordinal)
					? _path + newSegment
					: _path + "/" + newSegment;
				return this;
			}

			public Builder AppendQueryParameter(string key, string value)
			{
				var pair = Encode(key) + "=" + Encode(value);
				_query = string.IsNullOrEmpty(_query) ? pair : _query + "&" + pair;
				return this;
			}

			public Builder ClearQuery() { _query = null; return this; }

			public Uri Build()
			{
				var text = new StringBuilder();
				if (_scheme != null)
				{
					text.Append(_scheme).Append(':');
				}

				if (_authority != null)
				{
					text.Append("//").Append(_authority);
				}

				text.Append(_path);
				if (_query != null)
				{
					text.Append('?').Append(_query);
				}

				if (_fragment != null)
				{
					text.Append('#').Append(_fragment);
				}

				return new Uri(text.ToString());
			}
		}
	}
}
