namespace UnitySlippyMap.WMS
{
	using System.CodeDom.Compiler;
	using System.Xml.Serialization;

	using System;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.38968")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum WMT_MS_CapabilitiesVersion {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlEnumAttribute("1.1.1")]
    Item111,
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("Xsd2Code", "3.4.0.38968")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public enum MetadataURLType {
    
    /// <remarks/>
    TC211,
    
    /// <remarks/>
    FGDC,
}
}
