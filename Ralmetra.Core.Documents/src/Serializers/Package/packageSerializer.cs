/*
 * Binds the package serializer to its generated reader and writer: Serialize and Deserialize cast
 * the object passed in to GeneratedPackageWriter or GeneratedPackageReader and call its root
 * method for the package element.
 */
using Ralmetra.Core.Documents.Epub.OPF;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Package
{
	/// <summary>
	/// <para xml:lang="pl" lang="pl">Konwerterm XML</para>
	/// <para xml:lang="en" lang="en">XML Converter</para>
	/// </summary>
	[XmlRoot(Namespace = "http://www.idpf.org/2007/opf")]
    public sealed class packageSerializer : BasePackageXmlSerializer
	{
		/// <summary>
		/// The casts hold because BasePackageXmlSerializer creates exactly these types; any other
		/// reader or writer would throw InvalidCastException.
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		protected override void Serialize(object obj, XmlSerializationWriter writer)
		{
			((GeneratedPackageWriter)(object)writer).WriteRoot_package(obj);
		}

        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
        protected override object Deserialize(XmlSerializationReader reader)
		{
			return ((GeneratedPackageReader)(object)reader).ReadRoot_package();
		}
	}
}
