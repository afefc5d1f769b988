namespace LoginManager {
    using System.Xml.Serialization;
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum GrantType {
        
        /// <remarks/>
        Execute,
        
        /// <remarks/>
        Edit,
        
        /// <remarks/>
        New,
        
        /// <remarks/>
        Delete,
        
        /// <remarks/>
        Browse,
        
        /// <remarks/>
        CustomizeForm,
        
        /// <remarks/>
        EditQuery,
        
        /// <remarks/>
        Import,
        
        /// <remarks/>
        Export,
        
        /// <remarks/>
        SilentMode,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum LoginSlotType {
        
        /// <remarks/>
        Invalid,
        
        /// <remarks/>
        Gdi,
        
        /// <remarks/>
        MagicDocument,
        
        /// <remarks/>
        EasyLook,
        
        /// <remarks/>
        ThirdPart,
        
        /// <remarks/>
        Mobile,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum MessageSensation {
        
        /// <remarks/>
        Information,
        
        /// <remarks/>
        ResultGreen,
        
        /// <remarks/>
        Warning,
        
        /// <remarks/>
        Error,
        
        /// <remarks/>
        AccessDenied,
        
        /// <remarks/>
        Help,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    [System.FlagsAttribute()]
    public enum MessageType {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        Contract = 2,
        
        /// <remarks/>
        Advrtsm = 4,
        
        /// <remarks/>
        Updates = 8,
        
        /// <remarks/>
        PostaLite = 16,
        
        /// <remarks/>
        Default = 32,
        
        /// <remarks/>
        DataSynch = 64,
    }
}
