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
	public class SuggestionsResponse {
		
		private int numSuggestionsField;
		
		private bool numSuggestionsFieldSpecified;
		
		private string prefixField;
		
		private string[] suggestionsField;

		/// <remarks/>
		public int numSuggestions {
			get {
				return this.numSuggestionsField;
			}
			set {
				this.numSuggestionsField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numSuggestionsSpecified {
			get {
				return this.numSuggestionsFieldSpecified;
			}
			set {
				this.numSuggestionsFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public string prefix {
			get {
				return this.prefixField;
			}
			set {
				this.prefixField = value;
			}
		}
		
		/// <remarks/>
		[XmlArrayItemAttribute("Suggestion", IsNullable=false)]
		public string[] Suggestions {
			get {
				return this.suggestionsField;
			}
			set {
				this.suggestionsField = value;
			}
		}
	}
}
