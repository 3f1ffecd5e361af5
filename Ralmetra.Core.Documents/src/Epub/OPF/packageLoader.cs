using System;
using System.IO;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Ralmetra.Core.Documents.Serializers.Package;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Core.Documents.Epub.OPF
{
    public class packageLoader
    {
        protected packageLoader()
        {
        }
        internal static packageSerializer serializer = new packageSerializer();
        public static void Init()
        {
            Load("docs/dummy.opf");
        }
        public static PackageMini Load(string filename)
        {
            using (new TimeTrace("packageLoader.Load"))
            {
                using (FileStream f = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Log.Verbose("packageLoader", "[Load] serializer.Deserialize(fs)");
                    package o = (package) serializer.Deserialize(f);
                    Log.Verbose("packageLoader", "[Load] end");
                    return new PackageMini(o);
                }
            }
        }

        public static package LoadFull(Stream fs)
        {
            return (package) serializer.Deserialize(new OPFReader(fs));
        }

        public static PackageMini Load(Stream fs, out package p)
        {
            using (new TimeTrace("PackageLoader.load"))
            {
                p = (package) serializer.Deserialize(DefaultXmlReader.Create(fs));
                return new PackageMini(p);
            }
        }

        
        public static PackageMini Load(Stream fs)
        {
            
            package p;
            return Load(fs, out p);
        }

        public static T GetData<T>(metadata meta) where T : class
        {
            foreach (object item in meta.Items)
            {
                if (item is T)
                {
                    return item as T;
                }
            }
            return default(T);
        }

        public static List<T> GetAllData<T>(metadata meta) where T : class
        {
            List<T> list = null;
            foreach (object item in meta.Items)
            {
                if (item is T)
                {
                    if (list == null)
                    {
                        list = new List<T>();
                    }
                    list.Add(item as T);
                }
            }

            return list;
        }


        public static List<string> GetStyles(PackageMini pkg, string basedir)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < pkg.manifest.Items.Length; ++i)
            {
                if (Path.GetExtension(pkg.manifest.Items[i].href) == ".css")
                {
                    list.Add(basedir + (basedir != ""?"/":"") + pkg.manifest.Items[i].href);
                }
            }
            return list;
        }


        public static Spine GetToc(PackageMini pkg, string basedir)
        {
            if (pkg == null)
                throw new Exception("package == null in GetToc!");
            int count = pkg.spine.itemref.Length;
            List<SpineEntry> list = new List<SpineEntry>(count);
            int idx = -1;
            string name = null;
            string path = null;
            if (pkg.guide != null && pkg.guide.reference != null)
            {
                for (int j = 0; j < pkg.guide.reference.Length; ++j)
                {
                    if (pkg.guide.reference[j].type != "cover")
                        continue;
                    string href = pkg.guide.reference[j].href;
                    if(path==null && (href.EndsWith(".png") || href.EndsWith(".jpg") || href.EndsWith(".jpeg")))
                    {
                        path = Path.Combine(basedir, href);
                        continue;
                    }
                    if (href.EndsWith("html") || href.EndsWith("htm"))
                    {
                        name = href;
                    }
                }
            }

            for (int i = 0; i < count; ++i)
            {
                try
                {

                    string href = pkg.manifest[pkg.spine.itemref[i].idref].href;

                    SpineEntry _spine = new SpineEntry(
                        basedir + (basedir != "" ? "/" : "") + href
                        );           
                    list.Add(_spine);
                    if (href == name)
                        idx = i;
                }
                catch (Exception)
                {
                }
            }
            if (path == null)
            {
                for (int i = 0; i < pkg.manifest.Items.Length; ++i)
                {
                    if (pkg.manifest.Items[i].id.StartsWith("cover"))
                    {
                        string href = pkg.manifest.Items[i].href;
                        if (path == null && (href.EndsWith(".png") || href.EndsWith(".jpg") || href.EndsWith(".jpeg")))
                        {
                            path = Path.Combine(basedir, href);
                            continue;
                        }
                        if (name == null)
                        {
                            if (href.EndsWith("html") || href.EndsWith("htm"))
                            {
                                name = href;
                            }
                        }
                    }
                }
            }
            string href2 = null;
            if (pkg.guide != null && pkg.guide.reference != null)
            {
                for (int i = 0; i < pkg.guide.reference.Length; ++i)
                {
                    if (pkg.guide.reference[i].type == "toc")
                    {
                        href2 = pkg.guide.reference[i].href;
                        break;
                    }
                }
            }
            if (href2 == null)
            {
                href2 = pkg.spine.toc != null? pkg.manifest[pkg.spine.toc].href : null;
            }
            Spine spine = new Spine(list.ToArray(), basedir, href2);
            if (idx >= 0)
            {
                spine.CoverPage = spine.Items[idx];
            }
            spine.CoverImage = path;
            return spine;
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(TypeName = "OPF20.package-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20packagecontent
    {
        private metadata metadataField;
        private manifest manifestField;
        private spine spineField;
        private tours toursField;
        private guide guideField;
        [XmlElement(Namespace = "http://www.idpf.org/2007/opf")]
        public metadata metadata
        {
            get
            {
                return metadataField;
            }
            set
            {
                metadataField = value;
            }
        }
        [XmlElement(Namespace = "http://www.idpf.org/2007/opf")]
        public manifest manifest
        {
            get
            {
                return manifestField;
            }
            set
            {
                manifestField = value;
            }
        }
        [XmlElement(Namespace = "http://www.idpf.org/2007/opf")]
        public spine spine
        {
            get
            {
                return spineField;
            }
            set
            {
                spineField = value;
            }
        }
        [XmlElement(Namespace = "http://www.idpf.org/2007/opf")]
        public tours tours
        {
            get
            {
                return toursField;
            }
            set
            {
                toursField = value;
            }
        }
        [XmlElement(Namespace = "http://www.idpf.org/2007/opf")]
        public guide guide
        {
            get
            {
                return guideField;
            }
            set
            {
                guideField = value;
            }
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(TypeName = "OPF20.guide-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20guidecontent
    {
        private reference[] referenceField;
        [XmlElement("reference", Namespace = "http://www.idpf.org/2007/opf")]
        public reference[] reference
        {
            get
            {
                return referenceField;
            }
            set
            {
                referenceField = value;
            }
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(TypeName = "OPF20.tours-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20tourscontent
    {
        private tour[] tourField;
        [XmlElement("tour", Namespace = "http://www.idpf.org/2007/opf")]
        public tour[] tour
        {
            get
            {
                return tourField;
            }
            set
            {
                tourField = value;
            }
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(TypeName = "OPF20.tour-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20tourcontent
    {
        private site[] siteField;
        [XmlElement("site", Namespace = "http://www.idpf.org/2007/opf")]
        public site[] site
        {
            get
            {
                return siteField;
            }
            set
            {
                siteField = value;
            }
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(TypeName = "OPF20.spine-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20spinecontent
    {
        private itemref[] itemrefField;
        [XmlElement("itemref", Namespace = "http://www.idpf.org/2007/opf")]
        public itemref[] itemref
        {
            get
            {
                return itemrefField;
            }
            set
            {
                itemrefField = value;
            }
        }
    }

    // OPF generated, but changed manually (xmlns attribute add)
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [XmlType(TypeName = "OPF20.manifest-content", Namespace = "http://purl.org/dc/terms/")]
    public class OPF20manifestcontent
    {
        private Dictionary<string, item> itemsDict;
        private item[] itemField;
        [XmlElement("item", Namespace = "http://www.idpf.org/2007/opf")]
        public item[] Items
        {
            get
            {
                return itemField;
            }
            set
            {
                itemField = value;
                itemsDict = new Dictionary<string, item>();
                foreach (item i in itemField)
                {
                    try
                    {
                        if (i != null)
                        {
                            itemsDict.Add(i.id, i);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        public item this[string str]
        {
            get { return itemsDict[str]; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
    public class item
    {
        private string idField;
        private string hrefField;
        private string mediatypeField;
        private string fallbackField;
        private string fallbackstyleField;
        private string requirednamespaceField;
        private string requiredmodulesField;
        [XmlAttribute(DataType = "ID")]
        public string id
        {
            get
            {
                return idField;
            }
            set
            {
                idField = value;
            }
        }
        [XmlAttribute]
        public string href
        {
            get
            {
                return hrefField;
            }
            set
            {
                hrefField = value;
            }
        }
        [XmlAttribute("media-type")]
        public string mediatype
        {
            get
            {
                return mediatypeField;
            }
            set
            {
                mediatypeField = value;
            }
        }
        [XmlAttribute(DataType = "IDREF")]
        public string fallback
        {
            get
            {
                return fallbackField;
            }
            set
            {
                fallbackField = value;
            }
        }
        [XmlAttribute("fallback-style", DataType = "IDREF")]
        public string fallbackstyle
        {
            get
            {
                return fallbackstyleField;
            }
            set
            {
                fallbackstyleField = value;
            }
        }
        [XmlAttribute("required-namespace")]
        public string requirednamespace
        {
            get
            {
                return requirednamespaceField;
            }
            set
            {
                requirednamespaceField = value;
            }
        }
        [XmlAttribute("required-modules")]
        public string requiredmodules
        {
            get
            {
                return requiredmodulesField;
            }
            set
            {
                requiredmodulesField = value;
            }
        }
    }

    public class OPFReader : XmlTextReader
    {
        public OPFReader(TextReader reader)
            : base(reader)
        {
            XmlResolver = null;
        }
        public OPFReader(Stream stream)
            : base(stream)
        {
            XmlResolver = null;
        }
    }
}
