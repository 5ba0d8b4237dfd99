namespace DCT.UpdateService {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.welvovia.com")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    public enum MicroModuleType {
        
        NoModule,
        
        Application,
        
        System,
        
        Option,
    }
}
