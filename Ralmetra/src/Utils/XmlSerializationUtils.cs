/*
 * Converts objects to and from XML strings with XmlSerializer.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ralmetra.Utils
{
	public static class XmlSerializationUtils
	{
		/// <summary>
		/// The serializer is built for type, not T; the result is then cast to T, which throws if
		/// the two don't match.
		/// </summary>
		public static T DeserializeFromXmlString<T>(string s, System.Type type)
		{
			var mySerializer = new XmlSerializer(type);
			using (var xmlReader = new StringReader(s))
			using (XmlReader xr = System.Xml.XmlReader.Create(xmlReader))
			{
				return (T)mySerializer.Deserialize(xr);
			}
		}

		public static string ToXmlString<T>(T item)
		{
			// Serializes using the runtime type of item, so subclass members are written; a null
			// item throws.
			var mySerializer = new XmlSerializer(item.GetType());
			var settings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = false };
			using (var ms = new StringWriter())
			{
				// The writer is disposed before ToString so that all output is flushed to the
				// StringWriter.
				using (XmlWriter xw = System.Xml.XmlWriter.Create(ms, settings))
				{
					mySerializer.Serialize(xw, item);
				}

				return ms.ToString();
			}
		}
	}
}
