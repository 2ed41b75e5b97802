namespace ConsumerHelpers.Storage.Response.XML {
    using System.Xml.Serialization;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/storage/v1")]
    [XmlInclude(typeof(Folder))]
    [XmlInclude(typeof(File))]
    public class StoredItem {
        
        private Attribute[] attributesField = new Attribute[0];
        
        private Ancestor[] ancestorsField;

        private string fileExtensionField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Attribute[] Attributes {
            get {
                return this.attributesField;
            }
            set {
                this.attributesField = value;
            }
        }

        public string name {
            get;
            set;
        }
        
        public string id {
            get;
            set;
        }

        public string parentId {
            get;
            set;
        }

        public string ownerId {
            get;
            set;
        }

        public string ownerName {
            get;
            set;
        }
        
        public System.DateTime created {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool createdSpecified {
            get;
            set;
        }
        
        public System.DateTime modified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifiedSpecified {
            get;
            set;
        }
        
        public string hash {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hashSpecified {
            get;
            set;
        }
        
        public string acl {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool aclSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlArrayItem("ancestor", IsNullable=false)]
        public Ancestor[] Ancestors {
            get {
                return this.ancestorsField;
            }
            set {
                this.ancestorsField = value;
            }
        }
        
        public string fileExtension {
            get {
                return this.fileExtensionField;
            }
            set {
                this.fileExtensionField = value;
            }
        }

        public string folderPath
        {
            get;
            set;
        }
    }
}
