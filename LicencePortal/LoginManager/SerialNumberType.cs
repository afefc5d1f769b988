using System;
using System.Xml.Serialization;

namespace LoginManager
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://alrorel.it/LoginManager/")]
    public enum SerialNumberType {
        
        /// <remarks/>
        Normal,
        
        /// <remarks/>
        Development,
        
        /// <remarks/>
        Reseller,
        
        /// <remarks/>
        Distributor,
        
        /// <remarks/>
        Demo,
        
        /// <remarks/>
        DevelopmentIU,
        
        /// <remarks/>
        Multi,
        
        /// <remarks/>
        StandAlone,
        
        /// <remarks/>
        Backup,
        
        /// <remarks/>
        Test,
        
        /// <remarks/>
        PersonalPlusK,
        
        /// <remarks/>
        DevelopmentPlusK,
        
        /// <remarks/>
        DevelopmentPlusUser,
        
        /// <remarks/>
        PersonalPlusUser,
        
        /// <remarks/>
        UNDEFINED,
    }
}
