using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Ncx
{
	[GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
	public class XmlSerializerContract : XmlSerializerImplementation
	{
		private Hashtable readMethods;
		private Hashtable writeMethods;
		private Hashtable typedSerializers;

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Zwraca funkcję, która dokona odczytu</description>
		/// <description lang="en" xml:lang="en">Returns function to read</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		public override XmlSerializationReader Reader => new GeneratedReader();

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Zwraca funkcję, która dokona zapisu</description>
		/// <description lang="en" xml:lang="en">Returns function to write</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		public override XmlSerializationWriter Writer => new GeneratedWriter();

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description>Reads methods</description>
		/// </item>
		/// </list>
		/// </summary>
		public override Hashtable ReadMethods
		{
			get
			{
				lock (this)
				{
					if (readMethods == null)
					{
						Hashtable hashtable = new Hashtable();
						hashtable.Add("Ralmetra.Core.Documents.Epub.Ncx", "ReadRoot_Ncx");
						readMethods = hashtable;
					}
				}
				return readMethods;
			}
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description>Write methods</description>
		/// </item>
		/// </list>
		/// </summary>
		public override Hashtable WriteMethods
		{
			get
			{
				lock (this)
				{
					if (writeMethods == null)
					{
						Hashtable hashtable = new Hashtable();
						hashtable.Add("Ralmetra.Core.Documents.Epub.Ncx", "WriteRoot_Ncx");
						writeMethods = hashtable;
					}
				}
				return writeMethods;
			}
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Stworzona funkcja do odczytu i zapisu</description>
		/// <description lang="en" xml:lang="en">Function to read and write</description>
		/// </item>
		/// </list>
		/// </summary>
		public override Hashtable TypedSerializers
		{
			get
			{
				lock (this)
				{
					if (typedSerializers == null)
					{
						Hashtable hashtable = new Hashtable();
						hashtable.Add("Ralmetra.Core.Documents.Epub.Ncx", new ncxSerializer());
						typedSerializers = hashtable;
					}
				}
				return typedSerializers;
			}
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Szuka funkcji serializującej i jeżeli ją znajdzie to ją zwraca</description>
		/// <description lang="en" xml:lang="en">Looks for serializer function and returns it if it's found</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="type">
		/// <para lang="pl" xml:lang="pl">Szukany typ</para>
		/// <para lang="en" xml:lang="en">Type to find</para>
		/// </param>
		/// <returns><see cref="XmlSerializer"/></returns>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2070:UnrecognizedReflectionPattern", Justification = "Reflection defaults are pretty safe")]
        public override XmlSerializer? GetSerializer(Type type)
		{
			string fullName = type.FullName;
            if (fullName == "Ralmetra.Core.Documents.Epub.Ncx") 
            {
                return (XmlSerializer)TypedSerializers["Ralmetra.Core.Documents.Epub.Ncx"];
            }
			return base.GetSerializer(type);
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Sprawdza czy jest funkcja serializująca dla podanego typu</description>
		/// <description lang="en" xml:lang="en">Checks if serialization function exist for given type</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="type">
		/// <para lang="pl" xml:lang="pl">Typ</para>
		/// <para lang="en" xml:lang="en">Type</para>
		/// </param>
		/// <returns><see cref="bool"/></returns>
		public override bool CanSerialize(Type type)
		{
            if (type == typeof(Ralmetra.Core.Documents.Epub.Ncx))
            {
                return true;
            }
			return false;
		}
	}
}
