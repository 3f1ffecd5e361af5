/*
 * Builds a compact copy of an OPF package from the XML-bound package types and writes it to, or
 * reads it from, a binary stream. The copy holds the spine, guide, manifest and a little metadata.
 * ToStream writes spine, guide, then manifest, and FromStream reads them in that same order, so
 * the two must stay matched. Metadata is never written, so a PackageMini read back has null
 * metadata. Strings go through BinaryWriter.Write(string) with null replaced by "", so nulls come
 * back as empty strings. Each array is preceded by its Int32 count.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Ralmetra.Core.Utils.Diag;
using System.Collections.Generic;

namespace Ralmetra.Core.Documents.Epub.OPF
{
    public class PackageMini
    {
        public SpineMini spine { get; set; }

        public GuideMini guide { get; set; }

        public ManifestMini manifest { get; set; }

        public MetaMini metadata { get; set; }

        /// <summary>
        /// pkg must be non-null, and the spine and manifest constructors dereference their
        /// arguments, while the guide and metadata constructors accept null.
        /// </summary>
        public PackageMini(package pkg)
        {
            spine = new SpineMini(pkg.spine);
            guide = new GuideMini(pkg.guide);
            manifest = new ManifestMini(pkg.manifest);
            metadata = new MetaMini(pkg.metadata);
        }

        /// <summary>
        /// Used only by FromStream, which fills the properties through an object initializer.
        /// </summary>
        private PackageMini() {		}

        public void ToStream(BinaryWriter w)
        {
            spine.ToStream(w);
            guide.ToStream(w);
            manifest.ToStream(w);
        }

        public static PackageMini FromStream(BinaryReader r)
        {
            // The initializer evaluates in written order, so the stream is read spine, guide,
            // manifest.
            return new PackageMini()
            {
                spine = SpineMini.FromStream(r),
                guide = GuideMini.FromStream(r),
                manifest = ManifestMini.FromStream(r)
            };
        }

        /// <summary>
        /// Keeps the title strings, one author name and the cover value from the full metadata.
        /// </summary>
        public class MetaMini
        {
            public string[] Title;
            public string Author;
            public string Cover;

            public MetaMini(metadata metadata)
            {
                // With no metadata or no items, Title, Author and Cover all stay null.
                if (metadata == null || metadata.Items.Length == 0)
                    return;

                title title = packageLoader.GetData<title>(metadata);

                if (title != null)
                    Title = title.Text;

                OPF20dcmetadatacontentCreator author = packageLoader.GetData<OPF20dcmetadatacontentCreator>(metadata);

                // Author is set only when the creator returned by GetData has role "aut" and at
                // least one text entry; its first text is used.
                if (author != null && author.role != null && author.role == "aut" && author.Text.Length > 0)
                    Author = author.Text[0];

                List<meta> mlist = packageLoader.GetAllData<meta>(metadata);

                // If several meta elements are named "cover", the last one's content wins.
                if (mlist != null)
                    foreach (meta m in mlist)
                        if (m.name == "cover")
                            Cover = m.content;
            }
        }

        public class ManifestMini
        {
            /// <summary>
            /// Lookup by item id for the indexer, filled alongside Items; the indexer throws
            /// KeyNotFoundException for an unknown id.
            /// </summary>
            protected Dictionary<string, ItemMini> itemsDict = new Dictionary<string, ItemMini>();

            public ItemMini[] Items { get; set; }

            public ItemMini this[string key] { get { return itemsDict[key]; } }

            private ManifestMini()
            {
            }

            public ManifestMini(manifest s)
            {
                Items = new ItemMini[s.Items.Length];

                for (int i = 0; i < s.Items.Length; i++)
                {
                    var manifestItem = new ItemMini(s.Items[i]);
                    Items[i] = manifestItem;
                    try
                    {
                        // Dictionary.Add throws on a repeated id, and the catch logs it. The
                        // dictionary then keeps the first item for that id, while Items still
                        // holds both.
                        itemsDict.Add(s.Items[i].id, manifestItem);
                    }
                    catch (Exception )
                    {
                        Log.Warning(this, "could not add entry [{0}, {1}]", s.Items[i].id, manifestItem.href);
                    }
                }
            }

            public void ToStream(BinaryWriter w)
            {
                // Record layout: Int32 count, then each item's id and href.
                w.Write(Items.Length);

                foreach (var item in Items)
                    item.ToStream(w);
            }

            public static ManifestMini FromStream(System.IO.BinaryReader s)
            {
                ManifestMini mm = new ManifestMini();

                int len = s.ReadInt32();

                mm.Items = new ItemMini[len];

                for (int i = 0; i < len; i++)
                {
                    mm.Items[i] = ItemMini.FromStream(s);
                    // On read, repeated ids are skipped without logging, again keeping the first.
                    // An id written as null comes back as "" and is indexed under "".
                    if (!mm.itemsDict.ContainsKey(mm.Items[i].id))
                        mm.itemsDict.Add(mm.Items[i].id, mm.Items[i]);
                }

                return mm;
            }
        }

        public class SpineMini
        {
            public string toc { get; set; }

            public ItemRefMini[] itemref { get; set; }

            private SpineMini()
            { }

            public SpineMini(spine s)
            {
                toc = s.toc;
                this.itemref = new ItemRefMini[s.itemref.Length];

                for (var i = 0; i < s.itemref.Length; i++)
                {
                    this.itemref[i] = new ItemRefMini(s.itemref[i]);
                }
            }

            public void ToStream(BinaryWriter w)
            {
                // Record layout: toc string, Int32 count, then one idref string per entry.
                w.Write(toc == null ? "" : toc);
                w.Write(itemref.Length);

                for (var i = 0; i < itemref.Length; i++)
                    itemref[i].ToStream(w);
            }

            public static SpineMini FromStream(BinaryReader r)
            {
                SpineMini sm = new SpineMini();

                sm.toc = r.ReadString();

                int len = r.ReadInt32();

                sm.itemref = new ItemRefMini[len];
                for (int i = 0; i < len; i++)
                    sm.itemref[i] = ItemRefMini.FromStream(r);

                return sm;
            }
        }

        public class GuideMini
        {
            public ReferenceMini[] reference { get; set; }

            public GuideMini(guide s)
            {
                // A missing guide or reference array yields an empty array, so ToStream writes a
                // count of 0 instead of failing.
                int len = s != null && s.reference != null ? s.reference.Length : 0;

                this.reference = new ReferenceMini[len];

                for (int i = 0; i < len; i++)
                {
                    this.reference[i] = new ReferenceMini(s.reference[i]);
                }
            }

            private GuideMini()
            { }

            public void ToStream(BinaryWriter w)
            {
                w.Write(reference.Length);

                for (var i = 0; i < reference.Length; i++)
                    reference[i].ToStream(w);
            }

            public static GuideMini FromStream(BinaryReader r)
            {
                GuideMini gm = new GuideMini();

                int len = r.ReadInt32();

                gm.reference = new ReferenceMini[len];
                for (int i = 0; i < len; i++)
                    gm.reference[i] = ReferenceMini.FromStream(r);

                return gm;
            }
        }

        public class ItemRefMini
        {
            public string idref { get; set; }

            private ItemRefMini()
            { }

            public ItemRefMini(itemref s)
            {
                idref = s.idref;
            }

            public void ToStream(BinaryWriter w)
            {
                w.Write(idref == null ? "" : idref);
            }

            public static ItemRefMini FromStream(BinaryReader r)
            {
                return new ItemRefMini()
                {
                    idref = r.ReadString()
                };
            }
        }

        /// <summary>
        /// Adds type to the id and href inherited from ItemMini.
        /// </summary>
        public class ReferenceMini : ItemMini
        {
            public string type { get; set; }

            public ReferenceMini(reference r)
            {
                this.id = r.id;
                this.href = r.href;
                this.type = r.type;
            }

            private ReferenceMini()
            { }

            /// <summary>
            /// This hides ItemMini.ToStream instead of overriding it, so it runs only through a
            /// ReferenceMini-typed reference, as in GuideMini. The record is id, href, type.
            /// </summary>
            public new void ToStream(BinaryWriter w)
            {
                base.ToStream(w);
                w.Write(type == null ? "" : type);
            }

            public static new ReferenceMini FromStream(BinaryReader r)
            {
                ReferenceMini m = new ReferenceMini();
                // The base reader returns a plain ItemMini, so its id and href are copied over
                // before the extra type string is read.
                ItemMini a = ItemMini.FromStream(r);

                m.id = a.id;
                m.href = a.href;

                m.type = r.ReadString();

                return m;
            }
        }

        public class ItemMini
        {
            public string id { get; set; }

            public string href { get; set; }

            /// <summary>
            /// Protected so that ReferenceMini and FromStream can build an instance without a
            /// source item.
            /// </summary>
            protected ItemMini()
            { }

            public ItemMini(item s)
            {
                id = s.id;
                href = s.href;
            }

            /// <summary>
            /// Writes id then href, the order FromStream reads them back.
            /// </summary>
            public void ToStream(BinaryWriter w)
            {
                w.Write(id == null ? "" : id);
                w.Write(href == null ? "" : href);
            }

            public static ItemMini FromStream(BinaryReader s)
            {
                return new ItemMini()
                {
                    id = s.ReadString(),
                    href = s.ReadString()
                };
            }
        }
    }
}
