using System.Xml.Serialization;

namespace WelmeRen.Web.Storage.AWS
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.vendor.example/aws/v1")]
    [System.Xml.Serialization.XmlRootAttribute("files", Namespace="http://ns.vendor.example/aws/v1", IsNullable=false)]
    public class ShardFiles {
        
        private ShardFile[] fileField;
        
        [System.Xml.Serialization.XmlElementAttribute("file")]
        public ShardFile[] file {
            get {
                return this.fileField;
            }
            set {
                this.fileField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.vendor.example/aws/v1")]
    public class ShardFile {
        
        private string urlField;
        
        private string filenameField;
        
        private string drawingIdField;
        
        private int drawingEntryExistsField;

        private bool drawingEntryExistsFieldSpecified;

        private string openStateField;

        public string url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        public string filename {
            get {
                return this.filenameField;
            }
            set {
                this.filenameField = value;
            }
        }
        
        public string drawingId {
            get {
                return this.drawingIdField;
            }
            set {
                this.drawingIdField = value;
            }
        }
        
        public int drawingEntryExists {
            get {
                return this.drawingEntryExistsField;
            }
            set {
                this.drawingEntryExistsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool drawingEntryExistsSpecified {
            get {
                return this.drawingEntryExistsFieldSpecified;
            }
            set {
                this.drawingEntryExistsFieldSpecified = value;
            }
        }


        [System.Xml.Serialization.XmlElementAttribute(IsNullable = true)]
        public string openState {
            get {
                return this.openStateField;
            }
            set {
                this.openStateField = value;
            }
        }
    }
}
