namespace LoginManager {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum DBMSType {
        
        UNKNOWN,
        
        SQLSERVER,
        
        ORACLE,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum DBNetworkType {
        
        Undefined,
        
        Large,
        
        Small,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum ActivationState {
        
        Demo,
        
        DemoWarning,
        
        SilentWarning,
        
        Warning,
        
        Activated,
        
        NoActivated,
        
        Disabled,
        
        Undefined,
    }
}
