using Ralmetra.Core.Documents.Epub;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Ralmetra.Core.Documents.Serializers.Ncx
{
	[GeneratedCodeAttribute("System.Xml", "2.0.50727.3038")]
	public class GeneratedWriter : XmlSerializationWriter
	{
		private static readonly MethodInfo toBinHexStringMethod = typeof(XmlConvert).GetMethod("ToBinHexString", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[1] { typeof(byte[]) }, null);
		private const string xmlNamespace = "http://www.w3.org/2000/xmlns/";

		private static string ToBinHexString(byte[] input)
		{
			if (input != null)
			{
#pragma warning disable IL3050
				return (string)toBinHexStringMethod.Invoke(null, new object[1] { input });
#pragma warning restore IL3050
			}
			return null;
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public void WriteRoot_Ncx(object o)
		{
			base.WriteStartDocument();
			Ralmetra.Core.Documents.Epub.Ncx ncx = (Ralmetra.Core.Documents.Epub.Ncx)o;
			base.TopLevelElement();
			WriteObject_Ncx(ncx, "ncx", "http://www.daisy.org/z3986/2005/ncx/", isNullable: true, needType: false, writeWrappingElem: true);
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_Ncx(Ralmetra.Core.Documents.Epub.Ncx ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
            if (!(ob.GetType() == typeof(Ralmetra.Core.Documents.Epub.Ncx)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("Ncx", "http://www.daisy.org/z3986/2005/ncx/");
			}
			WriteObject_Head(ob.head, "head", "http://www.daisy.org/z3986/2005/ncx/", isNullable: false, needType: false, writeWrappingElem: true);
			WriteObject_DocTitle(ob.docTitle, "docTitle", "http://www.daisy.org/z3986/2005/ncx/", isNullable: false, needType: false, writeWrappingElem: true);
			if (ob.navMap != null)
			{
				base.WriteStartElement("navMap", "http://www.daisy.org/z3986/2005/ncx/", ob.navMap);
				for (int i = 0; i < ob.navMap.Length; i++)
				{
					WriteObject_NavPoint(ob.navMap[i], "navPoint", "http://www.daisy.org/z3986/2005/ncx/", isNullable: false, needType: false, writeWrappingElem: true);
				}
				base.WriteEndElement(ob.navMap);
			}
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_Head(Ralmetra.Core.Documents.Epub.Ncx.Head ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
			if (!(ob.GetType() == typeof(global::Ralmetra.Core.Documents.Epub.Ncx.Head)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("Head", "http://www.daisy.org/z3986/2005/ncx/");
			}
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_DocTitle(Ralmetra.Core.Documents.Epub.Ncx.DocTitle ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
			if (!(ob.GetType() == typeof(Ralmetra.Core.Documents.Epub.Ncx.DocTitle)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("DocTitle", "http://www.daisy.org/z3986/2005/ncx/");
			}
			base.WriteElementString("text", "http://www.daisy.org/z3986/2005/ncx/", ob.title);
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_NavPoint(Ralmetra.Core.Documents.Epub.Ncx.NavPoint ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
			if (!(ob.GetType() == typeof(global::Ralmetra.Core.Documents.Epub.Ncx.NavPoint)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("NavPoint", "http://www.daisy.org/z3986/2005/ncx/");
			}
			base.WriteAttribute("id", "", ob.id);
			base.WriteAttribute("playOrder", "", ob.playOrder);
			WriteObject_NavLabel(ob.navLabel, "navLabel", "http://www.daisy.org/z3986/2005/ncx/", isNullable: false, needType: false, writeWrappingElem: true);
			WriteObject_Content(ob.content, "content", "http://www.daisy.org/z3986/2005/ncx/", isNullable: false, needType: false, writeWrappingElem: true);
			if (ob.navPoints != null)
			{
				for (int i = 0; i < ob.navPoints.Length; i++)
				{
					WriteObject_NavPoint(ob.navPoints[i], "navPoint", "http://www.daisy.org/z3986/2005/ncx/", isNullable: true, needType: false, writeWrappingElem: true);
				}
			}
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_NavLabel(Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
			if (!(ob.GetType() == typeof(global::Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("NavLabel", "http://www.daisy.org/z3986/2005/ncx/");
			}
			base.WriteElementString("text", "http://www.daisy.org/z3986/2005/ncx/", ob.label);
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		private void WriteObject_Content(Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content ob, string element, string namesp, bool isNullable, bool needType, bool writeWrappingElem)
		{
			if (ob == null)
			{
				if (isNullable)
				{
					base.WriteNullTagLiteral(element, namesp);
				}
				return;
			}
			if (!(ob.GetType() == typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content)))
			{
				throw CreateUnknownTypeException(ob);
			}
			if (writeWrappingElem)
			{
				base.WriteStartElement(element, namesp, ob);
			}
			if (needType)
			{
				base.WriteXsiType("Content", "http://www.daisy.org/z3986/2005/ncx/");
			}
			base.WriteAttribute("src", "", ob.src);
			if (writeWrappingElem)
			{
				base.WriteEndElement(ob);
			}
		}

		protected override void InitCallbacks()
		{
		}
	}
}
