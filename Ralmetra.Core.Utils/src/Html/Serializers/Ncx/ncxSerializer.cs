/*
 * Reads and writes Ncx documents through the reader and writer that BaseXmlSerializer supplies.
 * The stream overload sets up an XmlReader and passes it to the inherited Deserialize, which ends
 * in GeneratedReader.ReadRoot_Ncx. Serialize forwards to GeneratedWriter.WriteRoot_Ncx.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ralmetra.Core.Utils.Html.Epub;

namespace Ralmetra.Core.Utils.Html.Serializers.Ncx {
	public sealed class ncxSerializer : BaseXmlSerializer {
		public object Deserialize(Stream s) {
			// These settings turn off validation and character checks, accept fragment-level
			// input, allow a DTD with no resolver for external resources, and skip processing
			// instructions.
			var settings = new XmlReaderSettings {
				ValidationType = ValidationType.None,
				CheckCharacters = false,
				IgnoreProcessingInstructions = true,
				ConformanceLevel = ConformanceLevel.Fragment,
				ProhibitDtd = false,
				XmlResolver = null,
				ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings,
			};
			// Disposing the reader leaves the stream open, because CloseInput keeps its default of
			// false.
			using (var r = XmlReader.Create(s, settings)) {
				return Deserialize(r);
			}
		}

		/// <summary>
		/// The casts here and in the Deserialize override hold only because BaseXmlSerializer
		/// creates exactly these reader and writer types.
		/// </summary>
		protected override void Serialize(object obj, System.Xml.Serialization.XmlSerializationWriter writer) {
			((GeneratedWriter)writer).WriteRoot_Ncx(obj);
		}

		protected override object Deserialize(XmlSerializationReader reader) {
			return ((GeneratedReader)reader).ReadRoot_Ncx();
		}
	}
}
