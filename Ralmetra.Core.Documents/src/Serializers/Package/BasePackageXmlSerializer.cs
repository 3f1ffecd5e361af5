/*
 * Supplies the package serializer's reader and writer: each CreateReader or CreateWriter call
 * returns a new GeneratedPackageReader or GeneratedPackageWriter, which is then handed to the
 * Serialize and Deserialize overrides of a derived class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Package
{
    public class BasePackageXmlSerializer : XmlSerializer
	{
        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification = "Reflection defaults are pretty safe")]
        protected override XmlSerializationReader CreateReader()
		{
			return new GeneratedPackageReader();
		}

        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification = "Reflection defaults are pretty safe")]
        protected override XmlSerializationWriter CreateWriter()
		{
			return new GeneratedPackageWriter();
		}

		/// <summary>
		/// Accepts every reader, whatever element it is positioned on.
		/// </summary>
		public override bool CanDeserialize(XmlReader xmlReader)
		{
			return true;
		}
	}
}
