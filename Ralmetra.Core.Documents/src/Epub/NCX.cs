namespace Ralmetra.Core.Documents.Epub {
	using System;
	using System.Linq;
	using System.Xml;
    using System.IO;
    using System.Xml.Serialization;
#if ANDROID
    using Android.Runtime;
#endif
    using Ralmetra.Core.Utils.Diag;
    using Ralmetra.Core.Documents.Serializers.Ncx;

    /*
    Children Elements (in sequence):
    meta, pageList?, navMap, navList*
    */
    [Serializable]
    [XmlRoot("ncx", Namespace = "http://www.daisy.org/z3986/2005/ncx/")]
#if ANDROID
    [Preserve(AllMembers=true)]
#endif
    public class Ncx {
        // Note that these don't match the documentation for the NCX format
        [Serializable]
        public class Head {
#if ANDROID
            [Preserve]
#endif
            public Head() { }
            
            
            /// <summary>
            /// Head writes nothing to the cache and FromStream reads nothing, so both sides stay
            /// aligned.
            /// </summary>
            public void ToStream(BinaryWriter w) {
            }
            public static Ncx.Head FromStream(BinaryReader r) {
                return new Ncx.Head();
            }
        }

        [Serializable]
        public class DocTitle {
#if ANDROID
            [Preserve]
#endif
            public DocTitle() { }

            [XmlElement("text")]
            public string title;
            public void ToStream(BinaryWriter w) {
                // A null title throws in BinaryWriter.Write, so the cache needs docTitle text
                // present.
                w.Write(title);
            }

            public static Ncx.DocTitle FromStream(BinaryReader r) {
                return new Ncx.DocTitle() {
                    title = r.ReadString()
                };
            }
        }

        [Serializable]
        public class NavPoint {
#if ANDROID
            [Preserve]
#endif
            public NavPoint() { }
            
            [XmlAttribute]
            public string id;
            [XmlAttribute]
            public string playOrder;

            [XmlElement]
            public NavLabel navLabel;
            [XmlElement]
            public Content content;
            [XmlElement("navPoint", IsNullable = true)]
            public NavPoint[] navPoints;

            /// <summary>
            /// Cache order is id, playOrder, label, content, then the child count and children
            /// depth-first; FromStream reads in the same order.
            /// </summary>
            public void ToStream(BinaryWriter s) {
                s.Write(id);
                s.Write(playOrder);
                navLabel.ToStream(s);
                content.ToStream(s);
                // A null child array is written as count 0 and comes back as an empty array, not
                // null.
                s.Write(navPoints != null ? navPoints.Length : 0);
                if (navPoints != null) {
                    foreach (var n in navPoints) {
                        n.ToStream(s);
                    }
                }
            }

            public static NavPoint FromStream(BinaryReader r) {
                var p = new NavPoint();
                p.id = r.ReadString();
                p.playOrder = r.ReadString();
                p.navLabel = NavLabel.FromStream(r);
                p.content = Content.FromStream(r);
                var n = r.ReadInt32();
                p.navPoints = new NavPoint[n];
                for (int i = 0; i < n; i++) {
                    p.navPoints[i] = NavPoint.FromStream(r);
                }                
                return p;
            }

            [Serializable]
            public class NavLabel {
#if ANDROID
                [Preserve]
#endif
                public NavLabel() { }
                [XmlElement("text")]
                public string label;
                public void ToStream(BinaryWriter s) {
                    s.Write(label);
                }

                public static NavLabel FromStream(BinaryReader r) {
                    return new NavLabel() {
                        label = r.ReadString()
                    };
                }
            }

            [Serializable]
            public class Content {
                string _src;
#if ANDROID
                [Preserve]
#endif
                public Content() { }
                /// <summary>
                /// Source document + anchor (relative to OPF file).
                /// </summary>
                [XmlAttribute("src")]
                public string  src { get { return _src; } set { 
                    // Every src, from XML or from the cache, is URL-decoded on assignment, so
                    // comparisons with file names use decoded text.
                    _src = UrlUtils.decodeUrl(value);                    
                } }
                /// <summary>
                /// Complete URL, containing "file://.../xx.html+anchor"
                /// </summary>
                [NonSerialized]
                public string  href;

                /// <summary>
                /// Only src is cached; href is not written and is null after FromStream.
                /// </summary>
                public void ToStream(BinaryWriter s) {
                    s.Write(src);
                }

                public static Content FromStream(BinaryReader r) {
                    return new Content() {
                        src = r.ReadString()
                    };
                }
            }
        }

#if ANDROID
        [Preserve]
#endif
        public Ncx() { }
        [XmlElement]
        public Head head ;
        [XmlElement]
        public DocTitle docTitle;
        [XmlArray("navMap"), XmlArrayItem("navPoint")]
        public NavPoint[] navMap;

        protected NavPoint current;

        public static Ncx Deserialize(Stream stream) {
            using (new TimeTrace("NCX.Deserialize")) {
                var sr = new Ralmetra.Core.Documents.Serializers.Ncx.ncxSerializer();
                return sr.Deserialize(stream) as Ncx;                
            }
        }

        /// <summary>
        /// Walks siblings from i in step dir; at the target level it returns the point, and above
        /// it dives into children from the first or last according to dir.
        /// </summary>
        NavPoint Goto(NavPoint[] navPoints,int i, int currentLvl, int lvl, int dir) {
            while (true) {
                if (i < 0)
                    return null;
                if (i >= navPoints.Length)
                    return null;
                // A negative lvl means any level, so the next sibling in that direction is
                // returned.
                if (lvl == currentLvl || lvl < 0)
                    return navPoints[i];
                if (lvl < currentLvl)
                    return null;    // do not continue, too deep
                if (lvl > currentLvl) {
                    if (navPoints[i].navPoints != null) {                        
                        var r = Goto(navPoints[i].navPoints, dir > 0 ? 0 : navPoints[i].navPoints.Length - 1, currentLvl + 1, lvl, dir);
                        if (r != null)
                            return r;
                    }
                }
                i += dir;
            }
        }

        /// <summary>
        /// Depth-first search for the point whose src equals currentFile, then steps one place in
        /// dir from it; found tells the callers the match was seen.
        /// </summary>
        NavPoint Goto(NavPoint[] navPoints,ref bool found, int currentLvl, string currentFile, int lvl,int dir) {            
            for (int i = 0; i < navPoints.Length; i++) {
                var n = navPoints[i];
                // The match is by exact src, so a src with an anchor does not match a bare file
                // name.
                if (!string.IsNullOrEmpty(n.content.src) && n.content.src == currentFile) {
                    found = true;                    
                } else if (n.navPoints != null) {
                    var r = Goto(n.navPoints, ref found, currentLvl + 1, currentFile, lvl, dir);
                    if (r != null)
                        return r;
                }
                if (found) {
                    // After a match inside children, the step starts from this parent's neighbour
                    // rather than the next child.
                    i += dir;
                    return Goto(navPoints, i, currentLvl, lvl, dir);
                }
            }            
            if (!found)
                return null;
            // Unreachable when found is true, because the loop returns at the first match.
            throw new Exception("something's wrong");
        }
        /// <summary>
        /// goto different chapter when there are different levels of chapters.
        /// </summary>
        /// <param name="currentFile"></param>
        /// <param name="lvl">level we're searching for - if -1, don't specify</param>
        /// <param name="dir">direction we're searching for - -1 or up for reverse, +1 or down</param>
        /// <returns></returns>
        public string Goto(string currentFile,int lvl, int dir) {
            var found = false;
            var n= Goto(navMap,ref found, 0, currentFile, lvl, dir);
            if (n == null)
                return null;
            return n.content.src;
        }

        /// <summary>
        /// Searches only the top level and its direct children; the result is [top] or [top,
        /// child], or null when nothing matches.
        /// </summary>
        public NavPoint[] FindFile(string f){
            for(int i=0;i<navMap.Length;i++){
                var src = navMap[i].content.src;
 							 // The anchor is removed before comparing top-level points and
 							 // their children.
 							 if (src.Contains("#")) {
                        int anchorPos = src.LastIndexOf('#');
                        src = src.Substring(0, anchorPos);
                    }
                if(src.Equals(f)){
      						  return new NavPoint[] { navMap[i] };
                }
                if(navMap[i].navPoints != null) {
                    for (int j = 0; j < navMap[i].navPoints.Length; j++) {
                        var childSrc = navMap[i].navPoints[j].content.src;
                        if (childSrc != null && childSrc.Contains("#")) {
                            childSrc = childSrc.Substring(0, childSrc.LastIndexOf('#'));
                        }
                        if (childSrc == f) {
                            return new NavPoint[] { navMap[i], navMap[i].navPoints[j] };
                        }
                    }
                }
            }
            return null;
        }

        public void ToStream(BinaryWriter s) {
            head.ToStream(s);
            docTitle.ToStream(s);
            // head and docTitle must not be null here; the map is written as a count followed by
            // each point.
            s.Write(navMap.Length);
            foreach (var n in navMap) {
                n.ToStream(s);
            }
        }

        public static Ncx FromStream(BinaryReader s) {
            var n = new Ncx();
            n.head = Head.FromStream(s);
            n.docTitle = DocTitle.FromStream(s);
            var m = s.ReadInt32();
            n.navMap = new NavPoint[m];
            for (int i = 0; i < m; i++) {
                n.navMap[i] = NavPoint.FromStream(s);
            }
            return n;
        }

    }
}
