namespace ConsumerHelpers.Storage.Response.XML {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/storage/v1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://ns.autodesk.com/storage/v1", IsNullable=false)]
    public class Response {
        
        private File[] filesField = new File[0];
        
        private Folder[] foldersField = new Folder[0];
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool itemsPerPageSpecified {
            get;
            set;
        }
        
        public int itemsPerPage {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool startIndexSpecified {
            get;
            set;
        }
        
        public long startIndex {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool totalResultsSpecified {
            get;
            set;
        }
        
        public long totalResults {
            get;
            set;
        }
        
        public string error {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public File[] Files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Folder[] Folders {
            get {
                return this.foldersField;
            }
            set {
                this.foldersField = value;
            }
        }
    }
}
