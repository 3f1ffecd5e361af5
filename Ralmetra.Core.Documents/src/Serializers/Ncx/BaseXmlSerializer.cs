using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Ncx
{
	/// <summary>
	/// <list type="bullet">
	/// <item>
	/// <description lang="pl" xml:lang="pl">Bazowa klasa dla funkcji, które mają odczytywać i zapisywać wyżej opisaną strukturę</description>
	/// <description lang="en" xml:lang="en">Base class for functions to read and write structure</description>
	/// </item>
	/// </list>
	/// </summary>
	[GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
    public class BaseXmlSerializer : XmlSerializer
	{
		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Tworzy funkcję odczytujacą strukturę</description>
		/// <description lang="en" xml:lang="en">Creates function for reading</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <returns><see cref="GeneratedReader"/></returns>
        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
        protected override XmlSerializationReader CreateReader()
		{
			return new GeneratedReader();
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Tworzy funkcję zapisującą strukturę</description>
		/// <description lang="en" xml:lang="en">Creates function for writing</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <returns><see cref="GeneratedWriter"/></returns>
        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
        protected override XmlSerializationWriter CreateWriter()
		{
			return new GeneratedWriter();
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Sprawdza możliwość odczytu ze strumienia</description>
		/// <description lang="en" xml:lang="en">Checks reading ability from the stream</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <returns>zawsze zwraca prawdę<para xml:lang="en" lang="en">Always return true</para></returns>
		public override bool CanDeserialize(XmlReader xmlReader)
		{
			return true;
		}
	}
}
