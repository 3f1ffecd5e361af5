/*
 * Maps EPUB container and NCX navigation XML onto plain classes, then works over the NCX table of
 * contents. An Ncx comes either from Deserialize, which reads XML, or from FromStream, which reads
 * a compact binary form written by ToStream in a fixed order: head, title, then a recursive
 * navPoint tree. ToHtml renders the first two levels of the tree as headings and lists. FindFile
 * returns the path to a file within those two levels, and Goto moves from the point for a file to
 * its neighbour at a chosen depth. Content.src is URL-decoded on every assignment, so all file
 * comparisons use the decoded form.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Ralmetra.Core.Utils.Html.HtmlTags.Container;
using Ralmetra.Core.Utils.Html.HtmlTags;
using Ralmetra.Core.Utils.Html.Serializers.Ncx;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Core.Utils.Html.Epub {
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("container", Namespace = "urn:oasis:names:tc:opendocument:xmlns:container")]
	public class Container {
		/// <summary>
		/// Starts as an empty array rather than null until deserialization fills it.
		/// </summary>
		[XmlArray(ElementName="rootfiles")]
		[XmlArrayItem(ElementName = "rootfile")]
		public RootFile[] RootFiles = new RootFile[0];
	}

	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("rootfile")]
	public class RootFile {
		[XmlAttribute("full-path")]
		public string FullPath = "";
	}

	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("ncx", Namespace = "http://www.daisy.org/z3986/2005/ncx/")]
	public class Ncx {

		[System.Xml.Serialization.XmlElementAttribute()]
		public Head head;

		[System.Xml.Serialization.XmlElementAttribute()]
		public DocTitle docTitle;

		[System.Xml.Serialization.XmlArrayAttribute("navMap")]
		[System.Xml.Serialization.XmlArrayItemAttribute("navPoint")]
		public NavPoint[] navMap;

		protected NavPoint current;

		/// <summary>
		/// Ampersands are replaced first so the entities added by later replacements are not
		/// escaped again, e.g. "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c"; null passes through
		/// as null.
		/// </summary>
		private static string HtmlEncode(string text) {
			if (text == null) {
				return null;
			}
			return text.Replace("&", "&amp;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.Replace("\"", "&quot;")
				.Replace("'", "&#39;");
		}

		/// <summary>
		/// Builds a full page: the title as an h2, each top-level point as an h3 wrapping a link,
		/// and its direct children as a list of links; deeper levels are left out.
		/// </summary>
		public string ToHtml() {
			var div = new HtmlDiv();
			div.addTag(new HtmlHeading {
				Level = 2,
				InnerText = HtmlEncode(docTitle.title ?? "")
			});

			foreach (var navPoint in navMap) {
				// The link target prefers href and falls back to the decoded src.
				var link = new HtmlLink {
					InnerText = HtmlEncode(navPoint.navLabel.label),
					Href = HtmlEncode(navPoint.content.href ?? navPoint.content.src)
				};

				var heading = new HtmlHeading() {
					Level = 3,
					InnerText = link.ToHtml()
				};

				div.addTag(heading);

				// Trees read by FromStream always have a child array, possibly empty, so such
				// points still get an empty list.
				if (navPoint.navPoints != null) {
					var ul = new HtmlUnorderedList();
					foreach (var subI in navPoint.navPoints) {
						var sublink = new HtmlLink {
							InnerText = HtmlEncode(subI.navLabel.label),
							Href = HtmlEncode(subI.content.href ?? subI.content.src)
						};
						var li = new HtmlListItem();
						li.addTag(sublink);

						ul.addTag(li);
					}
					div.addTag(ul);
				}
			}

			return "<html><head></head><body>" + div.ToHtml() + "</body></html>";
		}

		public static Ncx Deserialize(Stream stream) {
			using (new TimeTrace("NCX.Deserialize")) {
				var serializer = new ncxSerializer();
				// The cast yields null if the serializer returns anything other than an Ncx; the
				// TimeTrace scope covers the whole read.
				return serializer.Deserialize(stream) as Ncx;
			}
		}
		
		/// <summary>
		/// lazy NavPoint finder
		/// </summary>
		/// <param name="navPoints">navigation points of the current level</param>
		/// <param name="i">where to start looking</param>
		/// <param name="currentLvl">current level</param>
		/// <param name="lvl">desired level. levels start in <b>0</b></param>
		/// <param name="dir">direction. should be <b>1</b> or <b>-1</b></param>
		private NavPoint Goto(NavPoint[] navPoints, int i, int currentLvl, int lvl, int dir) {
			// Scans from i in steps of dir and returns the first point at depth lvl, entering
			// children from the near end (first child going forward, last going back); a negative
			// lvl returns the point at i itself. E.g. with [A(a1,a2), B], start 0, lvl 1, dir 1: A
			// is too shallow but has children, so the recursion returns a1.
			while (true) {
				// level not reached and our position is out of range
				// thus never to be reached
				if (i < 0) {
					return null;
				} else if (i >= navPoints.Length) {
					return null;
				}
				// this is the level we are looking for
				else if (lvl == currentLvl || lvl < 0) {
					return navPoints[i];
				} 
				else if (lvl < currentLvl) {
					// A shallower target cannot lie inside this subtree; null lets the caller move
					// on at its own level.
					return null;
				}
				// we need to go deaper...
				else if (lvl > currentLvl && navPoints[i].navPoints != null) {
					var nav = Goto(navPoints[i].navPoints,
						dir > 0 ? 0 : navPoints[i].navPoints.Length - 1,
						currentLvl + 1,
						lvl,
						dir);

					// we found a point that meets our requirements
					if (nav != null) {
						return nav;
					}
				}

				// Reached when the point is too shallow and either has no children or none
				// matched, so move on to the neighbour.
				i += dir;
			}
		}

		/// <summary>
		/// Depth-first search for the point whose src equals currentFile. found is shared through
		/// ref so that, once it is set deep down, each enclosing level resumes from its own
		/// neighbour of the branch holding the match. The matched point's own children are never
		/// visited.
		/// </summary>
		private NavPoint Goto(NavPoint[] navPoints, ref bool found, int currentLvl, string currentFile, int lvl, int dir) {
			for (int i = 0; i < navPoints.Length; i++) {
				var pnt = navPoints[i];

				if (!string.IsNullOrEmpty(pnt.content.src) && pnt.content.src == currentFile) {
					found = true;

				} else if (pnt.navPoints != null) {
					var nav = Goto(pnt.navPoints, ref found, currentLvl + 1, currentFile, lvl, dir);
					if (nav != null) {
						return nav;
					}
				}

				// Set by a match here, or by a match in the child branch that had no suitable
				// successor there. E.g. with [ch1, ch2, ch3], file ch2, lvl 0, dir 1: the match is
				// at i=1, and the scan from i=2 returns ch3.
				if (found) {
					i += dir;
					// no proper point found deeper - continue from the neighbour on this level
					return Goto(navPoints, i, currentLvl, lvl, dir);
				}
			}

			// The file is not in this subtree, so the caller goes on to its next point.
			if (!found) {
				return null;

			} else {
				throw new Exception("something's wrong");
			}
		}

		/// <summary>
		/// Returns the decoded src of the next (dir 1) or previous (dir -1) point at depth lvl, or
		/// null if the file is absent or has no such neighbour.
		/// </summary>
		public string Goto(string currentFile, int lvl, int dir) {
			bool found = false;

			var pnt = Goto(navMap, ref found, 0, currentFile, lvl, dir);
			if (pnt == null) {
				return null;
			}

			return pnt.content.src;
		}

		/// <summary>
		/// Returns the path to the first match: one element for a top-level point, or parent then
		/// child for a second-level one.
		/// </summary>
		public NavPoint[] FindFile(string f) {
			for (int i1 = 0; i1 < navMap.Length; i1++) {
				if (navMap[i1].content.src == f) {
					return new NavPoint[] { navMap[i1] };
				} else {
					if (navMap[i1].navPoints != null) {
						for (int i2 = 0; i2 < navMap[i1].navPoints.Length; i2++) {
							if (navMap[i1].navPoints[i2].content.src == f) {
								return new NavPoint[] { navMap[i1], navMap[i1].navPoints[i2] };

							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Writes the layout FromStream reads back. BinaryWriter.Write(string) throws on null, so
		/// the title and every point's id, playOrder, label and src must be set.
		/// </summary>
		public void ToStream(BinaryWriter s) {
			head.ToStream(s);
			docTitle.ToStream(s);
			s.Write(navMap.Length);
			foreach (var navPoint in navMap) {
				navPoint.ToStream(s);
			}
		}

		public static Ncx FromStream(BinaryReader s) {
			var ret = new Ncx();
			ret.head = Head.FromStream(s);
			ret.docTitle = DocTitle.FromStream(s);
			var navMapCount = s.ReadInt32();
			ret.navMap = new NavPoint[navMapCount];
			for (int i = 0; i < navMapCount; i++) {
				ret.navMap[i] = NavPoint.FromStream(s);
			}
			return ret;
		}

		[System.SerializableAttribute()]
		public class Head {
			/// <summary>
			/// Head holds no data, so it writes nothing and FromStream reads nothing for it.
			/// </summary>
			public void ToStream(BinaryWriter w) {

			}

			public static Head FromStream(BinaryReader r) {
				return new Head();
			}
		}

		[System.SerializableAttribute()]
		public class DocTitle {
			[System.Xml.Serialization.XmlElementAttribute("text")]
			public string title;

			public void ToStream(BinaryWriter w) {
				w.Write(title);
			}

			public static DocTitle FromStream(BinaryReader r) {
				var ret = new DocTitle();
				ret.title = r.ReadString();
				return ret;
			}
		}

		[System.SerializableAttribute()]
		public class NavPoint {

			[System.Xml.Serialization.XmlAttributeAttribute()]
			public string id;

			[System.Xml.Serialization.XmlAttributeAttribute()]
			public string playOrder;

			[System.Xml.Serialization.XmlElementAttribute()]
			public NavLabel navLabel;

			[System.Xml.Serialization.XmlElementAttribute()]
			public Content content;

			[System.Xml.Serialization.XmlElementAttribute("navPoint", IsNullable=true)]
			public NavPoint[] navPoints;

			public void ToStream(BinaryWriter s) {
				s.Write(id);
				s.Write(playOrder);
				navLabel.ToStream(s);
				content.ToStream(s);
				// Child count is written as 0 for a null array, followed by the children
				// depth-first.
				s.Write(navPoints != null ? navPoints.Length : 0);
				if (navPoints != null) {
					foreach (var navPoint in navPoints) {
						navPoint.ToStream(s);
					}
				}
			}

			public static NavPoint FromStream(BinaryReader r) {
				var ret = new NavPoint();
				ret.id = r.ReadString();
				ret.playOrder = r.ReadString();
				ret.navLabel = NavLabel.FromStream(r);
				ret.content = Content.FromStream(r);
				var navPointsCount = r.ReadInt32();
				// The array is always allocated, so a child array written as null comes back
				// empty.
				ret.navPoints = new NavPoint[navPointsCount];
				for (int i = 0; i < navPointsCount; i++) {
					ret.navPoints[i] = FromStream(r);
				}
				return ret;
			}

			[System.SerializableAttribute()]
			public class NavLabel {
				[System.Xml.Serialization.XmlElementAttribute("text")]
				public string label;

				public void ToStream(BinaryWriter s) {
					s.Write(label);
				}

				public static NavLabel FromStream(BinaryReader r) {
					var ret = new NavLabel();
					ret.label = r.ReadString();
					return ret;
				}
			}

			[System.SerializableAttribute()]
			public class Content {
				private string _src;

				[XmlAttribute("src")]
				public string src {
					get {
						return _src;
					}
					set {
						// Whether src comes from XML, FromStream or a caller, it is stored
						// decoded, e.g. "ch%201.html" becomes "ch 1.html".
						_src = System.Web.HttpUtility.UrlDecode(value);
					}
				}

				/// <summary>
				/// href is not part of the binary form, so after FromStream it is null and ToHtml
				/// uses src.
				/// </summary>
				[NonSerialized]
				public string href;

				public void ToStream(BinaryWriter s) {
					s.Write(src);
				}

				public static Content FromStream(BinaryReader r) {
					var ret = new Content();
					ret.src = r.ReadString();
					return ret;
				}
			}
		}
	}


}
