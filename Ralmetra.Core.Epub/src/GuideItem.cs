/*
 * Represents one OPF guide reference. The href, type and title attributes are read from the tag,
 * and href is resolved to a content item through EpubStructure.FindByPathInSpine without requiring
 * spine membership. The type string is mapped to GuideItemType. The item can be written back as a
 * reference element and round-tripped through the binary format used by EpubStructure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Majestic12;

namespace Ralmetra.Core.Epub
{
	public class GuideItem
	{

		public ContentItem Content { get; internal set; }

		public bool IsKnownGuideItem
		{
			get
			{
				return Type != GuideItemType.UNKNOWN;
			}
		}

		public GuideItemType Type { get; private set; }

		public string TypeName
		{
			get
			{
				return type;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
		}

		/// <summary>
		/// Throws EpubStructureException when href or type is missing or href resolves to nothing;
		/// EpubStructure.parseOpf turns these into warnings. Passing false suppresses the
		/// not-in-spine warning for manifest items.
		/// </summary>
		internal GuideItem(EpubStructure ctx, HTMLchunk chunk)
		{
			ParseGuideItem(chunk);
			if (string.IsNullOrEmpty(href))
			{
				throw new EpubStructureException("guide item has no href");
			}
			if (string.IsNullOrEmpty(type))
			{
				throw new EpubStructureException("guide item has no type");
			}
			Content = ctx.FindByPathInSpine(href, false);
			if (Content == null)
			{
				throw new EpubStructureException(string.Format("failed to find content for guide item {0}, type={1}", href, type));
			}
			Type = GetGuidType();
		}

		private GuideItem()
		{
		}
		/// <summary>
		/// Copies only the raw attributes; Content and Type keep their defaults.
		/// </summary>
		internal GuideItem Clone()
		{
			return new GuideItem { href = href, title = title, type = type };
		}


		private void ParseGuideItem(HTMLchunk chunk)
		{
			href = chunk.GetParamValue("href");
			type = chunk.GetParamValue("type");
			title = chunk.GetParamValue("title");
		}

		public override string ToString()
		{
			return string.Format("type={0}, title={1}, href={2}", type, title, href);
		}

		/// <summary>
		/// Matches the type attribute exactly and case-sensitively; any other value maps to
		/// UNKNOWN, which stays in the guide list but never in the known items.
		/// </summary>
		private GuideItemType GetGuidType()
		{
			switch (type)
			{
				case GUIDE_ACKNOWLEDGEMENTS:
					return GuideItemType.ACKNOWLEDGEMENTS;
				case GUIDE_BIBLIOGRAPHY:
					return GuideItemType.BIBLIOGRAPHY;
				case GUIDE_COLOPHON:
					return GuideItemType.COLOPHON;
				case GUIDE_COPYRIGHT:
					return GuideItemType.COPYRIGHT;
				case GUIDE_COVER:
					return GuideItemType.COVER;
				case GUIDE_DEDICATION:
					return GuideItemType.DEDICATION;
				case GUIDE_EPIGRAPH:
					return GuideItemType.EPIGRAPH;
				case GUIDE_FORWORD:
					return GuideItemType.FOREWORD;
				case GUIDE_GLOSSARY:
					return GuideItemType.GLOSSARY;
				case GUIDE_INDEX:
					return GuideItemType.INDEX;
				case GUIDE_LOI:
					return GuideItemType.LIST_OF_ILUSTRATIONS;
				case GUIDE_LOT:
					return GuideItemType.LIST_OF_TABLES;
				case GUIDE_NOTES:
					return GuideItemType.NOTES;
				case GUIDE_PREFACE:
					return GuideItemType.PREFACE;
				case GUIDE_TEXT:
					return GuideItemType.TEXT;
				case GUIDE_TITLE_PAGE:
					return GuideItemType.TITLE_PAGE;
				case GUIDE_TOC:
					return GuideItemType.TOC;
				default:
					return GuideItemType.UNKNOWN;
			}
		}

		private const string GUIDE_COVER = "cover";
		private const string GUIDE_TITLE_PAGE = "title-page";
		private const string GUIDE_TOC = "toc";
		private const string GUIDE_INDEX = "index";
		private const string GUIDE_GLOSSARY = "glossary";
		private const string GUIDE_ACKNOWLEDGEMENTS = "acknowledgements";
		private const string GUIDE_BIBLIOGRAPHY = "bibliography";
		private const string GUIDE_COLOPHON = "colophon";
		private const string GUIDE_COPYRIGHT = "copyright-page";
		private const string GUIDE_DEDICATION = "dedication";
		private const string GUIDE_EPIGRAPH = "epigraph";
		private const string GUIDE_FORWORD = "forword";
		private const string GUIDE_LOI = "loi";
		private const string GUIDE_LOT = "lot";
		private const string GUIDE_NOTES = "notes";
		private const string GUIDE_PREFACE = "preface";
		private const string GUIDE_TEXT = "text";

		private string href;
		private string type;
		private string title;

		internal void Save(StringBuilder sb)
		{
			Save(sb, 0);
		}

		/// <summary>
		/// Each non-empty attribute is written as stored, after level tabs, as a self-closing
		/// reference element.
		/// </summary>
		internal void Save(StringBuilder sb, int level)
		{
			for (int i = 0; i < level; i++)
			{
				sb.Append('\t');
			}
			sb.AppendFormat("<{0}", "reference");
			if (!String.IsNullOrEmpty(href))
			{
				sb.AppendFormat(" {0}=\"{1}\"", "href", href);
			}
			if (!String.IsNullOrEmpty(title))
			{
				sb.AppendFormat(" {0}=\"{1}\"", "title", title);
			}
			if (!String.IsNullOrEmpty(type))
			{
				sb.AppendFormat(" {0}=\"{1}\"", "type", type);
			}
			sb.AppendLine("/>");
		}

		/// <summary>
		/// The field order must match the BinaryReader constructor; Content is stored by its id.
		/// </summary>
		internal void Serialize(BinaryWriter writer)
		{
			SerializerUtil.Serialize(writer, Content.Id);
			SerializerUtil.Serialize(writer, href);
			SerializerUtil.Serialize(writer, title);
			SerializerUtil.Serialize(writer, type);
			writer.Write((int)Type);
		}

		/// <summary>
		/// Looks up the content by id in map and throws EpubStructureException for an unknown id;
		/// Type is read as stored, not recomputed from the type string.
		/// </summary>
		internal GuideItem(BinaryReader reader, Dictionary<string, ContentItem> map)
		{
			string itemId = SerializerUtil.DeserializeString(reader);
			if (!map.ContainsKey(itemId))
			{
				throw new EpubStructureException("unable to find content id=" + itemId);
			}

			Content = map[itemId];
			href = SerializerUtil.DeserializeString(reader);
			title = SerializerUtil.DeserializeString(reader);
			type = SerializerUtil.DeserializeString(reader);
			Type = (GuideItemType)reader.ReadInt32();
		}
	}
}
