/*
 * Supplies GeneratedReader and GeneratedWriter as this XmlSerializer's reader and writer;
 * ncxSerializer casts to exactly these types.
 */
using System.Xml.Serialization;

namespace Ralmetra.Core.Utils.Html.Serializers.Ncx {
	public class BaseXmlSerializer: XmlSerializer {
		protected override System.Xml.Serialization.XmlSerializationReader CreateReader() {
			return new GeneratedReader();
		}
		protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter() {
			return new GeneratedWriter();
		}
	}
}
