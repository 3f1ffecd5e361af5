using Ralmetra.Core.Documents.Epub;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Ncx
{
	/// <summary>
	/// <para xml:lang="pl" lang="pl">Konwerterm XML</para>
	/// <para xml:lang="en" lang="en">XML Converter</para>
	/// </summary>
	[XmlRoot(Namespace = "http://www.daisy.org/z3986/2005/ncx/")]
    public sealed class ncxSerializer : BaseXmlSerializer
	{
		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje klasę <see cref="Ncx"/> ze strumienia.</description>
		/// <description lang="en" xml:lang="en">Reads a <see cref="Ncx"/> class from the stream.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="s"><see cref="Stream"/></param>
		/// <returns><see cref="Ncx"/></returns>
		public object Deserialize(Stream s)
		{
			// Lenient settings so real-world navigation files load: DTDs are allowed but never
			// fetched (no resolver), bad characters are not rejected, and fragment conformance
			// tolerates stray content before the root, which the reader then skips.
			XmlReaderSettings val = new XmlReaderSettings
			{
                ValidationType = ValidationType.None,
                #pragma warning disable SYSLIB0043
                CheckCharacters = false,
				IgnoreProcessingInstructions = true,
                ConformanceLevel = ConformanceLevel.Fragment,
				ProhibitDtd = false,
                ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings,
				XmlResolver = null,
                #pragma warning restore SYSLIB0043
                IgnoreWhitespace = true
			};
			// The reader is disposed here, but the caller's stream is left open.
			using (XmlReader reader = XmlReader.Create(s, val))
			{
				return Deserialize(reader);
			}
		}

		/// <summary>
		/// Writes the root through GeneratedWriter; obj must be an Ncx or the writer throws.
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		protected override void Serialize(object obj, XmlSerializationWriter writer)
		{
			((GeneratedWriter)(object)writer).WriteRoot_Ncx(obj);
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		protected override object Deserialize(XmlSerializationReader reader)
		{
			// The cast assumes the reader came from CreateReader, which always returns
			// GeneratedReader.
			return ((GeneratedReader)(object)reader).ReadRoot_Ncx();
		}
	}
}
