/*
 * Maps the type name Ralmetra.Core.Documents.Epub.OPF.package to its root read and write method
 * names and to one shared packageSerializer, which GetSerializer returns for that type. The three
 * tables are built lazily on first access under a lock on this instance, so each is created once
 * even with concurrent callers, and later reads return the same table. Reader and Writer instead
 * create a new object on every access.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Package
{
    public class XmlPackageSerializerContract : XmlSerializerImplementation
	{
		private Hashtable readMethods;

		private Hashtable writeMethods;

		private Hashtable typedSerializers;

		public override XmlSerializationReader? Reader
		{
			[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
			get
			{
				return new GeneratedPackageReader();
			}
		}

		public override XmlSerializationWriter? Writer
		{
			[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
			get
			{
				return new GeneratedPackageWriter();
			}
		}

		public override Hashtable ReadMethods
		{
			get
			{
				// The null check sits inside the lock so two threads cannot both build and assign
				// the table.
				lock (this)
				{
					if (readMethods == null)
					{
						Hashtable hashtable = new Hashtable();
						hashtable.Add("Ralmetra.Core.Documents.Epub.OPF.package", "ReadRoot_package");
						readMethods = hashtable;
					}
				}
				return readMethods;
			}
		}

		public override Hashtable WriteMethods
		{
			get
			{
				lock (this)
				{
					if (writeMethods == null)
					{
						Hashtable hashtable = new Hashtable();
						hashtable.Add("Ralmetra.Core.Documents.Epub.OPF.package", "WriteRoot_package");
						writeMethods = hashtable;
					}
				}
				return writeMethods;
			}
		}

		public override Hashtable TypedSerializers
		{
			get
			{
				lock (this)
				{
					if (typedSerializers == null)
					{
						Hashtable hashtable = new Hashtable();
						// Only one serializer instance is stored, so every GetSerializer call for
						// the package type shares it.
						hashtable.Add("Ralmetra.Core.Documents.Epub.OPF.package", new packageSerializer());
						typedSerializers = hashtable;
					}
				}
				return typedSerializers;
			}
		}

        [UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2026:RequiresUnreferencedCode", Justification="Reflection defaults are pretty safe")]
        public override XmlSerializer GetSerializer(Type type)
		{
			string fullName = type.FullName;
			// Matching is by full type name; any other type goes to the base implementation.
			if (fullName == "Ralmetra.Core.Documents.Epub.OPF.package")
			{
				return (XmlSerializer)TypedSerializers["Ralmetra.Core.Documents.Epub.OPF.package"];
			}
			return base.GetSerializer(type);
		}

		public override bool CanSerialize(Type type)
		{
			// Exact type comparison, so a subclass of package returns false.
			if (type == typeof(global::Ralmetra.Core.Documents.Epub.OPF.package))
			{
				return true;
			}
			return false;
		}
	}
}
