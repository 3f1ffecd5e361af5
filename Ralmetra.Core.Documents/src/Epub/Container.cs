/*
 * Models the root-files list of an EPUB container document. Deserialize reads it from XML through
 * the generated container serializer, while ToStream and FromStream keep a compact binary cache
 * copy. The binary form is the root-file count followed by each root file's path, so FromStream
 * must read exactly what ToStream wrote, in the same order.
 */
namespace Ralmetra.Core.Documents.Epub {
    using System.Xml.Serialization;
    using Ralmetra.Core.Utils.Diag;
    using Ralmetra.Core.Documents.Serializers.Container;
    using System.IO;

    [XmlRootAttribute("container", Namespace = "urn:oasis:names:tc:opendocument:xmlns:container")]
    [System.SerializableAttribute()]
    public class Container {
        [XmlArrayAttribute("rootfiles")]
        [XmlArrayItemAttribute("rootfile")]
        public RootFile[] RootFiles = new RootFile[] { };

        public static Container Deserialize(Stream s) {
            using (new TimeTrace("Container.Deserialize")) {
                using(var xml=DefaultXmlReader.Create(s)){
                    return new containerSerializer().Deserialize(xml) as Container;
                }
            }
        }

        public void ToStream(BinaryWriter w) {
            w.Write(RootFiles.Length);
            foreach(var r in RootFiles) {
                r.ToStream(w);
            }
        }

        public static Container FromStream(BinaryReader r) {
            var c = new Container();
            // The count written by ToStream sizes the array, and each path is then read back with
            // BinaryReader.ReadString.
            var n = r.ReadInt32();
            c.RootFiles = new RootFile[n];
            for(int i=0;i<n;i++) {
                c.RootFiles[i] = RootFile.FromStream(r);
            }
            return c;
        }
    }

    [XmlRootAttribute("rootfile")]
    [System.SerializableAttribute()]
    public class RootFile {
        [XmlAttributeAttribute("full-path")]
        public string FullPath = "";

        public void ToStream(BinaryWriter w) {
            w.Write(FullPath);
        }

        public static RootFile FromStream(BinaryReader r) {
            return new RootFile {
                FullPath = r.ReadString()
            };
        }
    }
}
