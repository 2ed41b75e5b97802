using System;
using System.CodeDom.Compiler;

using System.Xml.Serialization;
using WelmeRen.Utils;
using WelmeRen.Web.Storage.Data;


namespace ConsumerHelpers.Storage.Response.XML
{
    [Serializable]
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [XmlTypeAttribute(Namespace = "http://ns.vendor.example/storage/v1")]
    public enum ObjectType {
        user,
        
        file,
        
        folder,
        
        comment,
        
        consumer,
        
        version,
        
        group,
    }
}
