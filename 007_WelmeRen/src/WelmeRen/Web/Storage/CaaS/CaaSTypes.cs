namespace WelmeRen.Web.Storage.CaaS {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://ns.autodesk.com/caas/v1", IsNullable=false)]
    public class Request {
        
        private Asset assetField;
        
        private CaaSContent caaSObjectField;
        
        private Comment commentField;
        
        private Content[] contentSetField;
        
        private string fieldsField;
        
        private Image imageField;
        
        private string localeField;
        
        private string pathField;
        
        public Asset Asset {
            get {
                return this.assetField;
            }
            set {
                this.assetField = value;
            }
        }
        
        public CaaSContent CaaSObject {
            get {
                return this.caaSObjectField;
            }
            set {
                this.caaSObjectField = value;
            }
        }
        
        public Comment Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public Content[] ContentSet {
            get {
                return this.contentSetField;
            }
            set {
                this.contentSetField = value;
            }
        }
        
        public string fields {
            get {
                return this.fieldsField;
            }
            set {
                this.fieldsField = value;
            }
        }
        
        public Image Image {
            get {
                return this.imageField;
            }
            set {
                this.imageField = value;
            }
        }
        
        public string locale {
            get {
                return this.localeField;
            }
            set {
                this.localeField = value;
            }
        }
        
        public string path {
            get {
                return this.pathField;
            }
            set {
                this.pathField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class Asset : Binary {
        
        private string assetidField;
        
        private System.DateTime assetUpdateDateField;
        
        private bool assetUpdateDateFieldSpecified;
        
        public string assetid {
            get {
                return this.assetidField;
            }
            set {
                this.assetidField = value;
            }
        }
        
        public System.DateTime assetUpdateDate {
            get {
                return this.assetUpdateDateField;
            }
            set {
                this.assetUpdateDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool assetUpdateDateSpecified {
            get {
                return this.assetUpdateDateFieldSpecified;
            }
            set {
                this.assetUpdateDateFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Image))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Asset))]
    public abstract class Binary {
        
        private string cacheTypeField;
        
        private string checkField;
        
        private bool dependentField;
        
        private string edgeCacheUriField;
        
        private string labelField;
        
        private string mimeTypeField;
        
        private string nameField;
        
        private long orderField;
        
        private string[] relTypesField;
        
        private long sizeField;
        
        private bool sizeFieldSpecified;
        
        private string viaField;
        
        public string cacheType {
            get {
                return this.cacheTypeField;
            }
            set {
                this.cacheTypeField = value;
            }
        }
        
        public string check {
            get {
                return this.checkField;
            }
            set {
                this.checkField = value;
            }
        }
        
        public bool dependent {
            get {
                return this.dependentField;
            }
            set {
                this.dependentField = value;
            }
        }
        
        public string edgeCacheUri {
            get {
                return this.edgeCacheUriField;
            }
            set {
                this.edgeCacheUriField = value;
            }
        }
        
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        public string mimeType {
            get {
                return this.mimeTypeField;
            }
            set {
                this.mimeTypeField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public long order {
            get {
                return this.orderField;
            }
            set {
                this.orderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("relType", IsNullable=false)]
        public string[] relTypes {
            get {
                return this.relTypesField;
            }
            set {
                this.relTypesField = value;
            }
        }
        
        public long size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sizeSpecified {
            get {
                return this.sizeFieldSpecified;
            }
            set {
                this.sizeFieldSpecified = value;
            }
        }
        
        public string via {
            get {
                return this.viaField;
            }
            set {
                this.viaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class Constraint {
        
        private long countField;
        
        private string keyField;
        
        private bool leafField;
        
        private string linkField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool leaf {
            get {
                return this.leafField;
            }
            set {
                this.leafField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string link {
            get {
                return this.linkField;
            }
            set {
                this.linkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class Facet {
        
        private Constraint[] constraintField;
        
        private string descriptionField;
        
        private string idField;
        
        private string keywordField;
        
        private string summaryField;
        
        [System.Xml.Serialization.XmlElementAttribute("Constraint")]
        public Constraint[] Constraint {
            get {
                return this.constraintField;
            }
            set {
                this.constraintField = value;
            }
        }
        
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string keyword {
            get {
                return this.keywordField;
            }
            set {
                this.keywordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string summary {
            get {
                return this.summaryField;
            }
            set {
                this.summaryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Content))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RatingAndReviews))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Comment))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CaaSContent))]
    public class CaaSObject {
        
        private string authorField;
        
        private string authoridField;
        
        private string autoUpdateVersionField;
        
        private string[] availabilitiesField;
        
        private string caasIdentityField;
        
        private string[] categoriesField;
        
        private string[] collectionsField;
        
        private string[] contentSubTypesField;
        
        private string contentTypeField;
        
        private System.DateTime dateCreatedField;
        
        private bool dateCreatedFieldSpecified;
        
        private System.DateTime dateUpdatedField;
        
        private bool dateUpdatedFieldSpecified;
        
        private string[] languagesField;
        
        private string namespaceField;
        
        private string ownerField;
        
        private string[] parentIdsField;
        
        private string[] platformProductsField;
        
        private string[] productVersionsField;
        
        private string publishStatusField;
        
        private string[] serviceIdsField;
        
        private string[] suitesField;
        
        private string[] tagsField;
        
        private string titleField;
        
        private string idField;
        
        private string[] uomsField;
        
        private bool useAsDefaultField;
        
        private bool useAsDefaultFieldSpecified;
        
        private string versionField;
        
        private string viaField;
        
        private string[] visibilitiesField;
        
        public string author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        public string authorid {
            get {
                return this.authoridField;
            }
            set {
                this.authoridField = value;
            }
        }
        
        public string autoUpdateVersion {
            get {
                return this.autoUpdateVersionField;
            }
            set {
                this.autoUpdateVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("availability", IsNullable=false)]
        public string[] availabilities {
            get {
                return this.availabilitiesField;
            }
            set {
                this.availabilitiesField = value;
            }
        }
        
        public string caasIdentity {
            get {
                return this.caasIdentityField;
            }
            set {
                this.caasIdentityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("category", IsNullable=false)]
        public string[] categories {
            get {
                return this.categoriesField;
            }
            set {
                this.categoriesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("collection", IsNullable=false)]
        public string[] collections {
            get {
                return this.collectionsField;
            }
            set {
                this.collectionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("contentSubType", IsNullable=false)]
        public string[] contentSubTypes {
            get {
                return this.contentSubTypesField;
            }
            set {
                this.contentSubTypesField = value;
            }
        }
        
        public string contentType {
            get {
                return this.contentTypeField;
            }
            set {
                this.contentTypeField = value;
            }
        }
        
        public System.DateTime dateCreated {
            get {
                return this.dateCreatedField;
            }
            set {
                this.dateCreatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dateCreatedSpecified {
            get {
                return this.dateCreatedFieldSpecified;
            }
            set {
                this.dateCreatedFieldSpecified = value;
            }
        }
        
        public System.DateTime dateUpdated {
            get {
                return this.dateUpdatedField;
            }
            set {
                this.dateUpdatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dateUpdatedSpecified {
            get {
                return this.dateUpdatedFieldSpecified;
            }
            set {
                this.dateUpdatedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("language", IsNullable=false)]
        public string[] languages {
            get {
                return this.languagesField;
            }
            set {
                this.languagesField = value;
            }
        }
        
        public string @namespace {
            get {
                return this.namespaceField;
            }
            set {
                this.namespaceField = value;
            }
        }
        
        public string owner {
            get {
                return this.ownerField;
            }
            set {
                this.ownerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("parentId", IsNullable=false)]
        public string[] parentIds {
            get {
                return this.parentIdsField;
            }
            set {
                this.parentIdsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("platformProduct", IsNullable=false)]
        public string[] platformProducts {
            get {
                return this.platformProductsField;
            }
            set {
                this.platformProductsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("productVersion", IsNullable=false)]
        public string[] productVersions {
            get {
                return this.productVersionsField;
            }
            set {
                this.productVersionsField = value;
            }
        }
        
        public string publishStatus {
            get {
                return this.publishStatusField;
            }
            set {
                this.publishStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("serviceId", IsNullable=false)]
        public string[] serviceIds {
            get {
                return this.serviceIdsField;
            }
            set {
                this.serviceIdsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("suite", IsNullable=false)]
        public string[] suites {
            get {
                return this.suitesField;
            }
            set {
                this.suitesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("tag", IsNullable=false)]
        public string[] tags {
            get {
                return this.tagsField;
            }
            set {
                this.tagsField = value;
            }
        }
        
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("uom", IsNullable=false)]
        public string[] uoms {
            get {
                return this.uomsField;
            }
            set {
                this.uomsField = value;
            }
        }
        
        public bool useAsDefault {
            get {
                return this.useAsDefaultField;
            }
            set {
                this.useAsDefaultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useAsDefaultSpecified {
            get {
                return this.useAsDefaultFieldSpecified;
            }
            set {
                this.useAsDefaultFieldSpecified = value;
            }
        }
        
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public string via {
            get {
                return this.viaField;
            }
            set {
                this.viaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("visibility", IsNullable=false)]
        public string[] visibilities {
            get {
                return this.visibilitiesField;
            }
            set {
                this.visibilitiesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class TopLevelMetadata {
        
        private string[] availabilityField;

        private string classNameField;
        
        private string idField;
        
        private bool includeInIndexField;
        
        private bool includeInIndexFieldSpecified;
        
        private string labelField;
        
        private string[] localeField;
        
        private string nameField;
        
        private string[] valueField;
        
        private string valueTypeField;
        
        [System.Xml.Serialization.XmlElementAttribute("availability", IsNullable=true)]
        public string[] availability {
            get {
                return this.availabilityField;
            }
            set {
                this.availabilityField = value;
            }
        }
        
        public string className {
            get {
                return this.classNameField;
            }
            set {
                this.classNameField = value;
            }
        }
        
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public bool includeInIndex {
            get {
                return this.includeInIndexField;
            }
            set {
                this.includeInIndexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool includeInIndexSpecified {
            get {
                return this.includeInIndexFieldSpecified;
            }
            set {
                this.includeInIndexFieldSpecified = value;
            }
        }
        
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("locale", IsNullable=true)]
        public string[] locale {
            get {
                return this.localeField;
            }
            set {
                this.localeField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("value", IsNullable=true)]
        public string[] value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        public string valueType {
            get {
                return this.valueTypeField;
            }
            set {
                this.valueTypeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class referringDoc {
        
        private string caasIdentityField;
        
        private string viaField;
        
        public string caasIdentity {
            get {
                return this.caasIdentityField;
            }
            set {
                this.caasIdentityField = value;
            }
        }
        
        public string via {
            get {
                return this.viaField;
            }
            set {
                this.viaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RatingAndReviews))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Comment))]
    public class Content : CaaSObject {
        
        private Asset[] caaSAssetsField;
        
        private Image[] caaSImagesField;
        
        private CaaSContent[] payloadsField;
        
        private referringDoc[] referringDocsField;
        
        private TopLevelMetadata[] topLevelMetadatasField;
        
        private bool updateAvailableField;

        private bool updateAvailableFieldSpecified;
        
        private string updateStatusField;
        
        private System.DateTime updatedField;
        
        private bool updatedFieldSpecified;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CaaSAsset", IsNullable=false)]
        public Asset[] CaaSAssets {
            get {
                return this.caaSAssetsField;
            }
            set {
                this.caaSAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CaaSImage", IsNullable=false)]
        public Image[] CaaSImages {
            get {
                return this.caaSImagesField;
            }
            set {
                this.caaSImagesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Payload", IsNullable=false)]
        public CaaSContent[] Payloads {
            get {
                return this.payloadsField;
            }
            set {
                this.payloadsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public referringDoc[] referringDocs {
            get {
                return this.referringDocsField;
            }
            set {
                this.referringDocsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public TopLevelMetadata[] TopLevelMetadatas {
            get {
                return this.topLevelMetadatasField;
            }
            set {
                this.topLevelMetadatasField = value;
            }
        }
        
        public bool updateAvailable {
            get {
                return this.updateAvailableField;
            }
            set {
                this.updateAvailableField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool updateAvailableSpecified {
            get {
                return this.updateAvailableFieldSpecified;
            }
            set {
                this.updateAvailableFieldSpecified = value;
            }
        }
        
        public string updateStatus {
            get {
                return this.updateStatusField;
            }
            set {
                this.updateStatusField = value;
            }
        }
        
        public System.DateTime updated {
            get {
                return this.updatedField;
            }
            set {
                this.updatedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool updatedSpecified {
            get {
                return this.updatedFieldSpecified;
            }
            set {
                this.updatedFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class Image : Binary {
        
        private string altTextField;
        
        private string imageidField;
        
        private System.DateTime imageUpdateDateField;
        
        private bool imageUpdateDateFieldSpecified;
        
        private string sizeXyField;
        
        public string altText {
            get {
                return this.altTextField;
            }
            set {
                this.altTextField = value;
            }
        }
        
        public string imageid {
            get {
                return this.imageidField;
            }
            set {
                this.imageidField = value;
            }
        }
        
        public System.DateTime imageUpdateDate {
            get {
                return this.imageUpdateDateField;
            }
            set {
                this.imageUpdateDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool imageUpdateDateSpecified {
            get {
                return this.imageUpdateDateFieldSpecified;
            }
            set {
                this.imageUpdateDateFieldSpecified = value;
            }
        }
        
        public string sizeXy {
            get {
                return this.sizeXyField;
            }
            set {
                this.sizeXyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
    public class CaaSContent : CaaSObject {
        
        private Asset[] caaSAssetsField;

        private Comment[] commentField;

        private Image[] caaSImagesField;
        
        private CaaSContent[] payloadsField;
        
        private RatingAndReviews ratingsAndReviewsField;
        
        private TopLevelMetadata[] topLevelMetadatasField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CaaSAsset", IsNullable=false)]
        public Asset[] CaaSAssets {
            get {
                return this.caaSAssetsField;
            }
            set {
                this.caaSAssetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Comment")]
        public Comment[] Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("CaaSImage", IsNullable=false)]
        public Image[] CaaSImages {
            get {
                return this.caaSImagesField;
            }
            set {
                this.caaSImagesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Payload", IsNullable=false)]
        public CaaSContent[] Payloads {
            get {
                return this.payloadsField;
            }
            set {
                this.payloadsField = value;
            }
        }
        
        public RatingAndReviews RatingsAndReviews {
            get {
                return this.ratingsAndReviewsField;
            }
            set {
                this.ratingsAndReviewsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public TopLevelMetadata[] TopLevelMetadatas {
            get {
                return this.topLevelMetadatasField;
            }
            set {
                this.topLevelMetadatasField = value;
            }
        }
    }

}
