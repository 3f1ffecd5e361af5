/*
 * Plugs the generated reader and writer into the XmlSerializer machinery for Container.
 * containerSerializer is what Container.Deserialize uses: its base class supplies a fresh
 * GeneratedReader or GeneratedWriter, and the overrides route to the root read and write methods.
 * XmlSerializerContract describes the same pairing through lookup tables keyed by the full name of
 * the Container type.
 */
namespace Ralmetra.Core.Documents.Serializers.Container {
    using System.Xml.Serialization;
    using System;
    using System.Xml;
    using Ralmetra.Core.Documents.Epub;
    using System.Collections;
    
    public class BaseXmlSerializer : System.Xml.Serialization.XmlSerializer {        
        protected override System.Xml.Serialization.XmlSerializationReader CreateReader() {
            return new GeneratedReader();
        }
        
        protected override System.Xml.Serialization.XmlSerializationWriter CreateWriter() {
            return new GeneratedWriter();
        }
        
        /// <summary>
        /// Always true, so no root check happens before reading; the root name and namespace are
        /// checked in ReadRoot_Container instead.
        /// </summary>
        public override bool CanDeserialize(System.Xml.XmlReader xmlReader) {
            return true;
        }
    }

    public sealed class containerSerializer : BaseXmlSerializer {   
        /// <summary>
        /// The cast holds because CreateWriter in the base class always returns a GeneratedWriter.
        /// </summary>
        protected override void Serialize(object obj, System.Xml.Serialization.XmlSerializationWriter writer) {
            ((GeneratedWriter)(writer)).WriteRoot_Container(obj);
        }
        
        protected override object Deserialize(System.Xml.Serialization.XmlSerializationReader reader) {
            return ((GeneratedReader)(reader)).ReadRoot_Container();
        }
    }

    public class XmlSerializerContract : System.Xml.Serialization.XmlSerializerImplementation {
        
        private System.Collections.Hashtable readMethods;
        
        private System.Collections.Hashtable writeMethods;
        
        private System.Collections.Hashtable typedSerializers;
        
        /// <summary>
        /// Each access returns a new reader, so callers do not share reader state.
        /// </summary>
        public override System.Xml.Serialization.XmlSerializationReader Reader {
            get {
                return new GeneratedReader();
            }
        }
        
        public override System.Xml.Serialization.XmlSerializationWriter Writer {
            get {
                return new GeneratedWriter();
            }
        }
        
        public override System.Collections.Hashtable ReadMethods {
            get {
                // The table is built once under a lock with a second null check, so concurrent
                // first calls publish a single instance; it maps the type name to the name of the
                // read method.
                if ((this.readMethods == null)) {
                    lock (this) {
                        if ((this.readMethods == null)) {
                            System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                            _tmp.Add("Ralmetra.Core.Documents.Epub.Container", "ReadRoot_Container");
                            this.readMethods = _tmp;
                        }
                    }
                }
                return this.readMethods;
            }
        }
        
        public override System.Collections.Hashtable WriteMethods {
            get {
                if ((this.writeMethods == null)) {
                    lock (this) {
                        if ((this.writeMethods == null)) {
                            System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                            _tmp.Add("Ralmetra.Core.Documents.Epub.Container", "WriteRoot_Container");
                            this.writeMethods = _tmp;
                        }
                    }
                }
                return this.writeMethods;
            }
        }
        
        public override System.Collections.Hashtable TypedSerializers {
            get {
                if ((this.typedSerializers == null)) {
                    lock (this) {
                        if ((this.typedSerializers == null)) {
                            System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
                            // One containerSerializer instance is kept, and GetSerializer hands it
                            // out for every Container request.
                            _tmp.Add("Ralmetra.Core.Documents.Epub.Container", (new containerSerializer()));
                            this.typedSerializers = _tmp;
                        }
                    }
                }
                return this.typedSerializers;
            }
        }
        
        public override  System.Xml.Serialization.XmlSerializer GetSerializer(System.Type type) {
            string key = type.FullName;
            // The match is by full type name, so only Ralmetra.Core.Documents.Epub.Container gets
            // the stored serializer; other types go to the base implementation.
            if ((key == "Ralmetra.Core.Documents.Epub.Container")) {
                return ((System.Xml.Serialization.XmlSerializer)(this.TypedSerializers["Ralmetra.Core.Documents.Epub.Container"]));
            }
            return base.GetSerializer(type);
        }
        
        public override bool CanSerialize(System.Type type) {
            // This uses exact type equality, so subclasses of Container are not reported as
            // serializable.
            if ((type == typeof(Container))) {
                return true;
            }
            return false;
        }
    }
}
