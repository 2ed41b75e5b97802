namespace ConsumerHelpers.Storage.Response.XML {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/storage/v1")]
    public class Ancestor {
        
        private BaseObject objectField;
        
        private int ordinalField;
        
        public BaseObject @object {
            get {
                return this.objectField;
            }
            set {
                this.objectField = value;
            }
        }
        
        public int ordinal {
            get {
                return this.ordinalField;
            }
            set {
                this.ordinalField = value;
            }
        }
    }
}
