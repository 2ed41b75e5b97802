namespace ConsumerHelpers.Storage.Response.XML {
    using System.Linq;
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/storage/v1")]
    public class File : StoredItem {
        
        private Link[] linksField;
        
        private TranslationStatus[] translationStatusesField;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fileSizeSpecified {
            get;
            set;
        }
        
        public long fileSize {
            get;
            set;
        }
        
        public string mimeType {
            get;
            set;
        }
        
        public string versionId {
            get;
            set;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Link[] Links {
            get {
                return this.linksField;
            }
            set {
                this.linksField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public TranslationStatus[] translationStatuses {
            get {
                return this.translationStatusesField;
            }
            set {
                this.translationStatusesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string crc
        {
            get {
                Attribute a = this.Attributes.SingleOrDefault(attr => attr.name == "x-ads-meta-crc");
                if(a != null) {
                    return a.value;
                }
                else {
                    return string.Empty;
                }
            }
        }
    }
}
