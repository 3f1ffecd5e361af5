/*
 * Holds one package item, built from a parsed element chunk or read back from a binary stream. The
 * chunk constructor decodes the href and joins it to the package directory to form ArchivePath.
 * Save writes the item out as an XML item element with the href encoded again. Serialize and the
 * BinaryReader constructor must keep the same field order, with a "version=2" marker string
 * written ahead of Href. Equality and hashing use Id alone.
 */
using System;
using System.IO;
using System.Text;
using Ralmetra.Core.Utils;
using Majestic12;
using System.Text.RegularExpressions;

namespace Ralmetra.Core.Epub
{
	public class ContentItem
	{
		/// <summary>
		/// Matches an encoded forward slash or backslash (%2f or %5c in either case) plus the one
		/// character after it, which must not be a percent sign; "a%2Fb" becomes "a/b", but a slash
		/// escape at the end of the string or directly before another escape stays encoded.
		/// </summary>
		private static readonly Regex slashFixRegex = new Regex(@"(?<slash>%(2f|2F|5c|5C))(?<rest>[^%]{1})");

		internal ContentItem()
		{
		}

		internal ContentItem(string opdsDir, HTMLchunk chunk)
		{
			Id = chunk.GetAttributeValue("id");
			// Href keeps the decoded path, and Save encodes it again on output.
			Href = UrlUtils.DecodeUrl(chunk.GetAttributeValue("href"));
			MediaType = chunk.GetAttributeValue("media-type");
			ManifestProperty = chunk.GetAttributeValue("properties");
			if (!string.IsNullOrEmpty(opdsDir))
			{
				// For example, opdsDir "OEBPS" and Href "text/ch1.xhtml" give
				// "OEBPS/text/ch1.xhtml".
				ArchivePath = opdsDir + "/" + Href;
			}
			else
			{
				ArchivePath = Href;
			}

			SpineProperty = chunk.GetAttributeValue("properties");
			var spineLinear = chunk.GetAttributeValue("linear");
			// A missing linear attribute counts as linear; only the exact, case-sensitive values
			// "no" and "false" make it non-linear.
			SpineIsLinear = spineLinear == null || !(spineLinear.Equals("no") || spineLinear.Equals("false"));

			// Id is checked only after every property is set, and Equals and GetHashCode rely on
			// it being non-null.
			if (String.IsNullOrEmpty(Id))
			{
				throw new EpubStructureException(@"invalid OPF file");
			}
		}

		public string Id { get; internal set; }
		public string Href { get; internal set; }
		public string MediaType { get; internal set; }

		public virtual string ArchivePath { get; protected internal set; }
		public string SpineProperty { get; internal set; }
		public string ManifestProperty { get; internal set; }
		public long Size { get; internal set; }
		public bool SpineIsLinear { get; set; }

		/// <summary>
		/// Two items with the same Id are equal even when their paths differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			var ci = obj as ContentItem;
			if (ci == null) return false;
			return Id.Equals(ci.Id);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override string ToString()
		{
			return ArchivePath;
		}

		/// <summary>
		/// Both paths become file URIs with leading slashes removed, so the result is relative to
		/// this item's folder; "OEBPS/text/a.xhtml" to "OEBPS/images/b.png" gives
		/// "../images/b.png", with escapes such as %20 turned back into characters.
		/// </summary>
		public string MakePathRelativeTo(ContentItem item)
		{
			if (item == null) throw new ArgumentNullException("item");
			Uri referenceUri = new Uri("file:///" + ArchivePath.TrimStart(new char [] { '/', '\\' }));
			Uri ciUri = new Uri("file:///" + item.ArchivePath.TrimStart(new char[] { '/', '\\' }));
			return Uri.UnescapeDataString(referenceUri.MakeRelativeUri(ciUri).ToString());
		}

		internal void Save(StringBuilder sb)
		{
			Save(sb, 0, null);
		}

		private static string ReplaceEncodedSlashes(Match match)
		{
			//reconstruction of encoded slash so it can be replaced with proper form
			return ((match.Value.IndexOf("2") != -1) ? "/" : "\\") + match.Groups["rest"];
		}

		/// <summary>
		/// Writes one self-closing item element on its own line, indented by indentLevel tabs and
		/// prefixed with opsNamespace when one is given.
		/// </summary>
		internal void Save(StringBuilder sb, int indentLevel, string opsNamespace, Action<string> warningAction = null)
		{
			for (int i = 0; i < indentLevel; i++) sb.Append('\t');
			sb.Append('<');
			if (!string.IsNullOrEmpty(opsNamespace))
				sb.AppendFormat("{0}:", opsNamespace);
			sb.Append("item");
			sb.AppendFormat(" id=\"{0}\"", Id);

			var dstHref = UrlUtils.EncodeUrl(Href);

			//our snake encoding: replace "%2f" or "%2F" with "/" and
			//replace "%5c" or "%5C" with "\"
			dstHref = slashFixRegex.Replace(dstHref, new MatchEvaluator(ReplaceEncodedSlashes));
			sb.AppendFormat(" href=\"{0}\"", dstHref);
			sb.AppendFormat(" media-type=\"{0}\"", MediaType);
			if (!string.IsNullOrEmpty(ManifestProperty))
				sb.AppendFormat(" properties=\"{0}\"", ManifestProperty);
			sb.AppendLine("/>");

			// A percent sign left after slash restoration means the href still has escapes, so a
			// warning is raised after the element is written.
			if (dstHref.IndexOf('%') != -1 && warningAction != null)
			{
				warningAction.Invoke(string.Format("WARN: manifest contains encoded url which can cause compatibility problems with some readers: {0}", dstHref));
			}
		}

		/// <summary>
		/// SpineProperty and ManifestProperty are not written, so they come back null when the item
		/// is read.
		/// </summary>
		internal void Serialize(BinaryWriter writer)
		{
			SerializerUtil.Serialize(writer, "version=2");
			SerializerUtil.Serialize(writer, Href);
			SerializerUtil.Serialize(writer, Id);
			SerializerUtil.Serialize(writer, MediaType);
			writer.Write(Size);
			SerializerUtil.Serialize(writer, ArchivePath);
			writer.Write(SpineIsLinear);
		}

		internal ContentItem(BinaryReader reader)
		{
			// Older streams start directly with Href; when the first string is the marker, the
			// real Href follows it. In the older layout SpineIsLinear keeps its default of false.
			int version = 1;

			Href = SerializerUtil.DeserializeString(reader);
			if (Href == "version=2")
				version = 2;

			if (version >= 2)
				Href = SerializerUtil.DeserializeString(reader);
			
			Id = SerializerUtil.DeserializeString(reader);
			MediaType = SerializerUtil.DeserializeString(reader);
			Size = reader.ReadInt64();
			ArchivePath = SerializerUtil.DeserializeString(reader);
			if (version >= 2)
			{
				SpineIsLinear = reader.ReadBoolean();
			}
		}
	}
}
