/*
 * One navPoint of an NCX table of contents, held as a tree. The parsing constructor reads the
 * navPoint's attributes, then consumes chunks from the shared parser up to the matching close tag.
 * Along the way it resolves the content link against the spine and recurses into nested navPoints.
 * Save writes the subtree back as NCX markup. Serialize records the parent and children by Id
 * only, so after all items are read back, SetupReferencesAfterDeserialization must be called on
 * each one to relink them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xplat.Linq;
using Majestic12;
using Ralmetra.Core.Epub.Extensions;
 
namespace Ralmetra.Core.Epub
{
	public class TocItem
	{
		private string deserializedParentId;
		private List<string> deserializedChildrenIds;
		/// <summary>
		/// Children returns a copy, so this list grows only through parsing, Clone and
		/// SetupReferencesAfterDeserialization.
		/// </summary>
		private List<TocItem> children = new List<TocItem>();

		public TocItem()
		{
			Depth = 1;
		}

		internal TocItem(EpubStructure epub, HTMLchunk chunk, HTMLparser parser, bool autoFixPlayOrder)
		{
			Id = chunk.GetAttributeValue("id");
			if (string.IsNullOrEmpty(Id))
			{
				throw new EpubStructureException("invalid TOC file");
			}

			// Any NavPoint without a valid id throws an error when determining the spine order, 
			// so we need to handle this.
			string playOrderStr = chunk.GetAttributeValue("playorder");
			Int32 playOrderValue = -1;
			// Int32.TryParse leaves 0 on failure, so a missing or non-numeric playorder becomes 0,
			// while a negative number keeps its value. Both cases warn, but an explicit 0 passes
			// silently.
			if (!Int32.TryParse(playOrderStr, out playOrderValue) || playOrderValue < 0)
			{
				if (epub.IsStrict)
				{
					throw new EpubStructureException("invalid TOC file");
				}

				if (string.IsNullOrEmpty(playOrderStr))
				{
					epub.FireParserWarning(string.Format("navItem id={0} has no playOrder", Id));
				}
				else
				{
					epub.FireParserWarning(string.Format("navItem id={0} has invalid playOrder: {1}", Id, playOrderStr));
				}
			}
			PlayOrder = playOrderValue;
			// Any value below 1 becomes DEFAULT_PLAY_ORDER when autoFixPlayOrder is set, and
			// nested items are always built with it set. Example: playorder="x" gives 0, then
			// 1000000000.
			if (PlayOrder < 1 && autoFixPlayOrder)
			{
				PlayOrder = DEFAULT_PLAY_ORDER;
			}

			Depth = 1;

			parseNavPoint(epub, parser);
		}

		public const int DEFAULT_PLAY_ORDER = 1000000000;

		/// <summary>
		/// A nested navpoint open tag builds a child that consumes its own subtree, including its
		/// close tag. The next navpoint close tag seen here therefore belongs to this item and ends
		/// the loop. readText is true only right after a text open tag, so only text directly
		/// inside it becomes Text.
		/// </summary>
		private void parseNavPoint(EpubStructure epub, HTMLparser parser)
		{
			HTMLchunk chunk = null;
			bool readText = false;
			bool parsing = true;
			while (parsing && ((chunk = parser.ParseNext()) != null))
			{
				switch (chunk.oType)
				{
					case HTMLchunkType.OpenTag:
						readText = chunk.sTag.Equals("text");
						if (chunk.sTag.Equals("content")) // <content src="OPS/Section0034.xhtml"/>
						{
							string src = chunk.GetAttributeValue("src");
							if (string.IsNullOrEmpty(src))
							{
								throw new EpubStructureException("navPoint with no content attached: " + PlayOrder);
							}

							// The anchor is split off into Anchor first, so only the file path is
							// looked up in the spine.
							src = StripAnchor(src);
							Content = epub.FindByPathInSpine(src);
							if (Content == null)
							{
								// If we are redirected to an external element don't complain about not being able to find it.
								if (src.StartsWith("www.") || src.StartsWith("http:") || src.StartsWith("https:"))
								{
									throw new ExternalNavPointReferenceException(src);
								}
								else
								{
									throw new MissingNavPointItemException(src);
								}
							}
						}
						if (chunk.sTag.Equals("navpoint")) // <navpoint>
						{
							TocItem child = new TocItem(epub, chunk, parser, true);
							child.Parent = this;
							// The child was built at depth 1 and gave its own children depth 2, so
							// SetDepth rewrites the whole subtree. Under a depth-1 parent, the
							// child becomes 2 and a grandchild becomes 3.
							child.SetDepth(Depth + 1);
							children.Add(child);
						}
						break;
					case HTMLchunkType.Text:
						// just a text between parent NavPoint
						if (readText)
						{
							Text = UrlUtils.DecodeHtml(chunk.oHTML).RemoveShy();
						}
						break;
					case HTMLchunkType.CloseTag:
						readText = false;
						// Only a navpoint close tag stops the loop; other close tags just end text
						// capture.
						parsing = !chunk.sTag.Equals("navpoint");
						break;
				}
			}
		}

		private void SetDepth(int depth)
		{
			Depth = depth;
			foreach (TocItem child in children)
			{
				child.SetDepth(depth + 1);
			}
		}

		/// <summary>
		/// Splits at the first '#': "OPS/a.xhtml#p3" sets Anchor to "p3" and returns "OPS/a.xhtml".
		/// Without a '#', Anchor is left unchanged.
		/// </summary>
		private string StripAnchor(string src)
		{
			// does the src have an anchor?
			int anchorStart = src.IndexOf('#');
			if (anchorStart == -1)
			{
				return src;
			}
			Anchor = src.Substring(anchorStart + 1, src.Length - anchorStart  - 1);
			src = src.Substring(0, anchorStart);
			return src;
		}

		public string Anchor { get; private set; }

		public string Text { get; set; }

		public string Id { get; set; }

		public int PlayOrder { get; set; }

		public ContentItem Content { get; set; }

		public int NcxFileOrder { get; internal set; }

		public int ChildCount
		{
			get
			{
				return children.Count;
			}
		}

		public TocItem[] Children
		{
			get
			{
				return children.ToArray();
			}
		}

		public TocItem Parent { get; private set; }

		public int Depth { get; private set; }

		/// <summary>
		/// Formats the text, the content's archive path and any anchor, so Content must be set.
		/// Equals and GetHashCode both use this string, so Id, PlayOrder and Depth do not affect
		/// equality.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}: {1}", Text, Content.ArchivePath);
			if (!string.IsNullOrEmpty(Anchor))
			{
				sb.AppendFormat("#{0}", Anchor);
			}
			return sb.ToString();
		}

		public override bool Equals(object obj)
		{
            var item = obj as TocItem;
            return item != null && ToString() == obj.ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Deep copy of the subtree: children are cloned recursively and re-parented to their
		/// copies. The returned root has no Parent, and Content is shared, not copied.
		/// </summary>
		public TocItem Clone()
		{
			TocItem result = new TocItem
			{
				Anchor = Anchor,
				Content = Content,
				Depth = Depth,
				Id = Id,
				NcxFileOrder = NcxFileOrder,
				PlayOrder = PlayOrder,
				Text = Text
			};
			foreach (TocItem child in children)
			{
				TocItem childClone = child.Clone();
				childClone.Parent = result;
				result.children.Add(childClone);
			}
			return result;
		}

		internal void Save(StringBuilder sb)
		{
			Save(sb, 0, null);
		}

		/// <summary>
		/// Tab-indented, with an optional namespace prefix. An item with no text, no content and no
		/// children is written as a self-closing tag. Children are written one level deeper.
		/// </summary>
		internal void Save(StringBuilder sb, int indentLevel, string opsNamespace)
		{
			MakeIndent(sb, indentLevel);

			sb.Append('<');
			if (!string.IsNullOrEmpty(opsNamespace))
			{
				sb.AppendFormat("{0}:", opsNamespace);
			}
			sb.Append("navpoint");

			sb.AppendFormat(" {1}=\"{0}\"", Id, "id");
			sb.AppendFormat(" {1}=\"{0}\"", PlayOrder, "playorder");
			if (string.IsNullOrEmpty(Text) && children.Count == 0 && Content == null)
			{
				sb.AppendLine("/>");
				return;
			}
			sb.AppendLine(">");

			if (!string.IsNullOrEmpty(Text))
			{
				MakeIndent(sb, indentLevel + 1);
				sb.AppendFormat("<{0}>", "text");
				// '&' is replaced first so the entities produced for '<' and '>' are not escaped
				// again.
				sb.Append(Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
				sb.AppendFormat("</{0}>", "text");
				sb.AppendLine();
			}
			if (Content != null)
			{
				MakeIndent(sb, indentLevel + 1);
				sb.AppendFormat("<{0} ", "content");
				sb.AppendFormat("{0}=\"", "src");
				sb.Append(Content.Href);
				if (!string.IsNullOrEmpty(Anchor))
				{
					sb.AppendFormat("#{0}", Anchor);
				}
				sb.AppendLine("\"/>");
			}
			foreach (TocItem child in children)
			{
				child.Save(sb, indentLevel + 1, opsNamespace);
			}
			sb.AppendLine(string.Format("</{0}>", string.IsNullOrEmpty(opsNamespace) ? "navpoint" : opsNamespace + ":navpoint"));
		}

		private void MakeIndent(StringBuilder sb, int level)
		{
			for (int i = 0; i < level; ++i)
			{
				sb.Append('\t');
			}
		}

		/// <summary>
		/// Field order must match the BinaryReader constructor. Content, the parent and the
		/// children are written as Ids, so Content must be non-null here.
		/// </summary>
		internal void Serialize(BinaryWriter writer)
		{
			SerializerUtil.Serialize(writer, Anchor);
			SerializerUtil.Serialize(writer, Content.Id);
			writer.Write(Depth);
			SerializerUtil.Serialize(writer, Id);
			writer.Write(NcxFileOrder);
			SerializerUtil.Serialize(writer, Parent != null ? Parent.Id : null);
			writer.Write(PlayOrder);
			SerializerUtil.Serialize(writer, Text);
			writer.Write(ChildCount);
			for (int i = 0; i < ChildCount; ++i)
			{
				SerializerUtil.Serialize(writer, children[i].Id);
			}
		}

		/// <summary>
		/// Reads fields in Serialize's order. The Dictionary indexer throws KeyNotFoundException
		/// for an unknown content id. Parent and children stay unset until
		/// SetupReferencesAfterDeserialization runs.
		/// </summary>
		internal TocItem(BinaryReader reader, Dictionary<string, ContentItem> all)
		{
			Anchor = SerializerUtil.DeserializeString(reader);
			string contentId = SerializerUtil.DeserializeString(reader);
			Content = all[contentId];
			Depth = reader.ReadInt32();
			Id = SerializerUtil.DeserializeString(reader);
			NcxFileOrder = reader.ReadInt32();
			deserializedParentId = SerializerUtil.DeserializeString(reader);
			PlayOrder = reader.ReadInt32();
			Text = SerializerUtil.DeserializeString(reader);
			int childCount = reader.ReadInt32();
			deserializedChildrenIds = new List<string>(childCount);
			for (int i = 0; i < childCount; ++i)
			{
				deserializedChildrenIds.Add(SerializerUtil.DeserializeString(reader));
			}
		}

		internal void SetupReferencesAfterDeserialization(List<TocItem> allPoints)
		{
			// Only items built by the BinaryReader constructor have this list, and it is cleared
			// at the end. Calling this on a parsed item, or calling it twice, throws.
			if (deserializedChildrenIds == null)
			{
				throw new EpubStructureException("invalid state while calling SetupReferencesAfterDeserialization");
			}

			if (!string.IsNullOrEmpty(deserializedParentId))
			{
				// A failed lookup's InvalidOperationException is rethrown with the missing id in
				// the message.
				try
				{
					Parent = Xplat.Linq.Linq.Single(allPoints, new Func<TocItem, bool>(n => n.Id == deserializedParentId));
				}
				catch (InvalidOperationException ex)
				{
					throw new InvalidOperationException("Failed to find parent Toc item with id: " + deserializedParentId, ex);
				}
			}

			foreach (string childId in deserializedChildrenIds)
			{
				try
				{
					children.Add(Xplat.Linq.Linq.Single(allPoints, new Func<TocItem, bool>(n => n.Id == childId)));
				}
				catch (InvalidOperationException ex)
				{
					throw new InvalidOperationException("Failed to add child Toc item with id: " + childId, ex);
				}
			}
			deserializedChildrenIds = null;
		}
	}
}
