/*
 * Builds an XmlReader over a stream that allows DTDs but sets no resolver for external references.
 */
using System.IO;
using System.Xml;

namespace Ralmetra.Core.Documents
{
	public class DefaultXmlReader
	{
		public DefaultXmlReader()
		{
		}

		public static XmlReader Create(Stream s)
		{
			return XmlReader.Create (s, new XmlReaderSettings {
				XmlResolver = null,
				ProhibitDtd = false
			});
		}
	}
}
