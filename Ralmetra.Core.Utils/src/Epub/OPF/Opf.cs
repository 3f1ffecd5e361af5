using System;

namespace Ralmetra.Core.Utils.Epub.OPF {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
	public enum itemrefLinear {
		yes,
		no,
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.idpf.org/2007/opf")]
	public enum packageVersion {
		[System.Xml.Serialization.XmlEnumAttribute("2.0")]
		Item20,
	}

}
