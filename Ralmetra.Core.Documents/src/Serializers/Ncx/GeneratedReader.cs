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
	public class GeneratedReader : XmlSerializationReader
    {
        private static readonly MethodInfo fromBinHexStringMethod = typeof(XmlConvert).GetMethod("FromBinHexString", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[1] { typeof(string) }, null);
        private static byte[] FromBinHexString(string input)
		{
			if (input != null)
			{
#pragma warning disable IL3050
				return (byte[])fromBinHexStringMethod.Invoke(null, new object[1] { input });
#pragma warning restore IL3050
			}
			return null;
		}

		private XmlNodeType moveToContent(XmlReader reader, string untilNode)
		{
			return moveToContent(reader, untilNode, isRoot: false);
		}

		private XmlNodeType moveToContent(XmlReader reader, string untilNode, bool isRoot)
		{
			if (isRoot)
			{
				while (base.Reader.NodeType != XmlNodeType.Element || base.Reader.LocalName != "ncx")
				{
					try
					{
						if (!base.Reader.Read())
						{
							break;
						}
					}
					catch (Exception ex)
					{
						_ = ex.Message;
						break;
					}
				}
				return reader.NodeType;
			}
			return reader.MoveToContent();
		}

		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public object ReadRoot_Ncx()
		{
			moveToContent(base.Reader, "ncx", isRoot: true);
			if (base.Reader.LocalName != "ncx" || base.Reader.NamespaceURI != "http://www.daisy.org/z3986/2005/ncx/")
			{
				throw CreateUnknownNodeException();
			}
			return ReadObject_Ncx(isNullable: true, checkType: true);
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje strukturę NCX</description>
		/// <description lang="en" xml:lang="en">Reads NCX structure</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public Ralmetra.Core.Documents.Epub.Ncx ReadObject_Ncx(bool isNullable, bool checkType)
		{
			Ralmetra.Core.Documents.Epub.Ncx result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "Ncx" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (Ralmetra.Core.Documents.Epub.Ncx)Activator.CreateInstance(typeof(Ralmetra.Core.Documents.Epub.Ncx), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			bool[] array = new bool[3];
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					if (base.Reader.LocalName == "docTitle" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[1])
					{
						array[1] = true;
						result.docTitle = ReadObject_DocTitle(isNullable: false, checkType: true);
					}
					else if (base.Reader.LocalName == "navMap" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[2])
					{
						Ralmetra.Core.Documents.Epub.Ncx.NavPoint[] array2 = null;
						if (!ReadNull())
						{
							array2 = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])EnsureArrayIndex(null, 0, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint));
							if (base.Reader.IsEmptyElement)
							{
								base.Reader.Skip();
								array2 = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])ShrinkArray(array2, 0, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint), isNullable: false);
							}
							else
							{
								int num = 0;
								base.Reader.ReadStartElement();
								moveToContent(base.Reader, null);
								while (base.Reader.NodeType != XmlNodeType.EndElement)
								{
									if (base.Reader.NodeType == XmlNodeType.Element)
									{
										if (base.Reader.LocalName == "navPoint" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/")
										{
											array2 = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])EnsureArrayIndex(array2, num, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint));
											array2[num] = ReadObject_NavPoint(isNullable: false, checkType: true);
											num++;
										}
										else
										{
											UnknownNode(null);
										}
									}
									else
									{
										UnknownNode(null);
									}
									moveToContent(base.Reader, null);
								}
								ReadEndElement();
								array2 = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])ShrinkArray(array2, num, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint), isNullable: false);
							}
						}
						Ralmetra.Core.Documents.Epub.Ncx.NavPoint[] array3 = array2;
						if (array3 != null)
						{
							result.navMap = array3;
						}
						array[2] = true;
					}
					else if (base.Reader.LocalName == "head" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[0])
					{
						array[0] = true;
						result.head = ReadObject_Head(isNullable: false, checkType: true);
					}
					else
					{
						UnknownNode(result);
					}
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
			ReadEndElement();
			return result;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje tytuł księgi</description>
		/// <description lang="en" xml:lang="en">Reads book title</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public Ralmetra.Core.Documents.Epub.Ncx.DocTitle ReadObject_DocTitle(bool isNullable, bool checkType)
		{
			Ralmetra.Core.Documents.Epub.Ncx.DocTitle result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "DocTitle" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (Ralmetra.Core.Documents.Epub.Ncx.DocTitle)Activator.CreateInstance(typeof(Ralmetra.Core.Documents.Epub.Ncx.DocTitle), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			bool[] array = new bool[2];
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					if (base.Reader.LocalName == "text" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[1])
					{
						array[1] = true;
						string text = base.Reader.ReadElementString();
						result.title = text;
					}
					else
					{
						UnknownNode(result);
					}
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
			ReadEndElement();
			return result;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje punkt nawigacji</description>
		/// <description lang="en" xml:lang="en">Reads the navigation point</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
        public Ralmetra.Core.Documents.Epub.Ncx.NavPoint ReadObject_NavPoint(bool isNullable, bool checkType)
		{
			Ralmetra.Core.Documents.Epub.Ncx.NavPoint result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "NavPoint" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint)Activator.CreateInstance(typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (base.Reader.LocalName == "id" && base.Reader.NamespaceURI == "")
					{
						result.id = base.Reader.Value;
					}
					else if (base.Reader.LocalName == "playOrder" && base.Reader.NamespaceURI == "")
					{
						result.playOrder = base.Reader.Value;
					}
					else if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			bool[] array = new bool[3];
			Ralmetra.Core.Documents.Epub.Ncx.NavPoint[] navPoints = null;
			int num = 0;
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					if (base.Reader.LocalName == "navLabel" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[0])
					{
						array[0] = true;
						result.navLabel = ReadObject_NavLabel(isNullable: false, checkType: true);
					}
					else if (base.Reader.LocalName == "navPoint" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[2])
					{
						navPoints = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])EnsureArrayIndex(navPoints, num, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint));
						navPoints[num] = ReadObject_NavPoint(isNullable: true, checkType: true);
						num++;
					}
					else if (base.Reader.LocalName == "content" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[1])
					{
						array[1] = true;
						result.content = ReadObject_Content(isNullable: false, checkType: true);
					}
					else
					{
						UnknownNode(result);
					}
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
            navPoints = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint[])ShrinkArray(navPoints, num, typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint), isNullable: true);
			result.navPoints = navPoints;
			ReadEndElement();
			return result;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje nagłówek struktury NCX</description>
		/// <description lang="en" xml:lang="en">Reads NCX structure header</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public Ralmetra.Core.Documents.Epub.Ncx.Head ReadObject_Head(bool isNullable, bool checkType)
		{
			global::Ralmetra.Core.Documents.Epub.Ncx.Head result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "Head" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (global::Ralmetra.Core.Documents.Epub.Ncx.Head)Activator.CreateInstance(typeof(global::Ralmetra.Core.Documents.Epub.Ncx.Head), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					UnknownNode(result);
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
			ReadEndElement();
			return result;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje etykietę nawigacji</description>
		/// <description lang="en" xml:lang="en">Reads navigation label</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel ReadObject_NavLabel(bool isNullable, bool checkType)
		{
			Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "NavLabel" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel)Activator.CreateInstance(typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint.NavLabel), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			bool[] array = new bool[2];
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					if (base.Reader.LocalName == "text" && base.Reader.NamespaceURI == "http://www.daisy.org/z3986/2005/ncx/" && !array[1])
					{
						array[1] = true;
						string text = base.Reader.ReadElementString();
						result.label = text;
					}
					else
					{
						UnknownNode(result);
					}
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
			ReadEndElement();
			return result;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>
		/// <description lang="pl" xml:lang="pl">Odczytuje zawartość punktu nawigacji</description>
		/// <description lang="en" xml:lang="en">Reads the content of navigation point</description>
		/// </item>
		/// </list>
		/// </summary>
		[UnconditionalSuppressMessageAttribute("ReflectionAnalysis", "IL2072:DynamicallyAccessedMembers", Justification="Reflection defaults are pretty safe")]
		public Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content ReadObject_Content(bool isNullable, bool checkType)
		{
			Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content result = null;
			if (isNullable && ReadNull())
			{
				return null;
			}
			if (checkType)
			{
				XmlQualifiedName xsiType = GetXsiType();
				if (xsiType != null && (xsiType.Name != "Content" || xsiType.Namespace != "http://www.daisy.org/z3986/2005/ncx/"))
				{
					throw CreateUnknownTypeException(xsiType);
				}
			}
			result = (Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content)Activator.CreateInstance(typeof(Ralmetra.Core.Documents.Epub.Ncx.NavPoint.Content), nonPublic: true);
			base.Reader.MoveToElement();
			if (base.Reader.AttributeCount > 0)
			{
				while (base.Reader.MoveToNextAttribute())
				{
					if (base.Reader.LocalName == "src" && base.Reader.NamespaceURI == "")
					{
						result.src = base.Reader.Value;
					}
					else if (!IsXmlnsAttribute(base.Reader.Name))
					{
						UnknownNode(result);
					}
				}
			}
			base.Reader.MoveToElement();
			base.Reader.MoveToElement();
			if (base.Reader.IsEmptyElement)
			{
				base.Reader.Skip();
				return result;
			}
			base.Reader.ReadStartElement();
			moveToContent(base.Reader, null);
			while (base.Reader.NodeType != XmlNodeType.EndElement)
			{
				if (base.Reader.NodeType == XmlNodeType.Element)
				{
					UnknownNode(result);
				}
				else
				{
					UnknownNode(result);
				}
				moveToContent(base.Reader, null);
			}
			ReadEndElement();
			return result;
		}

		protected override void InitCallbacks()
		{
			_ = base.Reader.Settings;
		}

		protected override void InitIDs()
		{
			_ = base.Reader.Settings;
		}
	}
}
