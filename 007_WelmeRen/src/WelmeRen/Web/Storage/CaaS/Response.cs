using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace WelmeRen.Web.Storage.CaaS {
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
	[XmlRootAttribute(Namespace="http://ns.autodesk.com/caas/v1", IsNullable=false)]
	[XmlInclude(typeof(SearchResponse))]
	public class Response {
		
		private CaaSContent[] caaSObjectsField;
		
		private Content[] contentSetField;
		
		private string[] errorsField;
		
		/// <remarks/>
		[XmlArrayItemAttribute("CaaSObject", IsNullable=false)]
		public CaaSContent[] CaaSObjects {
			get {
				return this.caaSObjectsField;
			}
			set {
				this.caaSObjectsField = value;
			}
		}
		
		/// <remarks/>
		[XmlArrayItemAttribute(IsNullable=false)]
		public Content[] ContentSet {
			get {
				return this.contentSetField;
			}
			set {
				this.contentSetField = value;
			}
		}
		
		/// <remarks/>
		[XmlArrayItemAttribute("Error", IsNullable=false)]
		public string[] Errors {
			get {
				return this.errorsField;
			}
			set {
				this.errorsField = value;
			}
		}
	}
	
	/// <remarks/>
	[GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[SerializableAttribute()]
	[DebuggerStepThroughAttribute()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://ns.autodesk.com/caas/v1")]
	[XmlRootAttribute(Namespace="http://ns.autodesk.com/caas/v1", IsNullable=false)]
	public class SearchResponse : Response {
		
		private Facet[] facetsField;
		
		private long itemsPerPageField;
		
		private long itemsPerPageSpecified1Field;
		
		private long startIndexField;
		
		private long startIndexSpecified1Field;
		
		private long totalResultsField;

		/// <remarks/>
		[XmlArrayItemAttribute(IsNullable=false)]
		public Facet[] Facets {
			get {
				return this.facetsField;
			}
			set {
				this.facetsField = value;
			}
		}
		
		/// <remarks/>
		[XmlAttributeAttribute()]
		public long itemsPerPage {
			get {
				return this.itemsPerPageField;
			}
			set {
				this.itemsPerPageField = value;
			}
		}
		
		/// <remarks/>
		[XmlAttributeAttribute("itemsPerPageSpecified")]
		public long itemsPerPageSpecified1 {
			get {
				return this.itemsPerPageSpecified1Field;
			}
			set {
				this.itemsPerPageSpecified1Field = value;
			}
		}
		
		/// <remarks/>
		[XmlAttributeAttribute()]
		public long startIndex {
			get {
				return this.startIndexField;
			}
			set {
				this.startIndexField = value;
			}
		}
		
		/// <remarks/>
		[XmlAttributeAttribute("startIndexSpecified")]
		public long startIndexSpecified1 {
			get {
				return this.startIndexSpecified1Field;
			}
			set {
				this.startIndexSpecified1Field = value;
			}
		}
		
		/// <remarks/>
		[XmlAttributeAttribute()]
		public long totalResults {
			get {
				return this.totalResultsField;
			}
			set {
				this.totalResultsField = value;
			}
		}
	}
}
