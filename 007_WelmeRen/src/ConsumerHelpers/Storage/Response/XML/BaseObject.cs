namespace ConsumerHelpers.Storage.Response.XML {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/storage/v1")]
    public class BaseObject {
        
        private string objectIdField;
        
        private ObjectType objectTypeField;
        
        private string objectNameField;
        
        private ImageObject objectImageField;
        
        public string objectId {
            get {
                return this.objectIdField;
            }
            set {
                this.objectIdField = value;
            }
        }
        
        public ObjectType objectType {
            get {
                return this.objectTypeField;
            }
            set {
                this.objectTypeField = value;
            }
        }
        
        public string objectName {
            get {
                return this.objectNameField;
            }
            set {
                this.objectNameField = value;
            }
        }
        
        public ImageObject objectImage {
            get {
                return this.objectImageField;
            }
            set {
                this.objectImageField = value;
            }
        }
    }
}
