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
	[XmlTypeAttribute(Namespace = "http://ns.autodesk.com/caas/v1")]
	public class Comment : Content {
		
		private string pathField;
		
		private string descriptionField;
		
		private string languageField;
		
		private double ratingField;
		
		private bool ratingFieldSpecified;
		
		private string reviewField;

		/// <remarks/>
		public string path {
			get {
				return this.pathField;
			}
			set {
				this.pathField = value;
			}
		}
		
		/// <remarks/>
		public string description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
		
		/// <remarks/>
		public string language {
			get {
				return this.languageField;
			}
			set {
				this.languageField = value;
			}
		}
		
		/// <remarks/>
		public double rating {
			get {
				return this.ratingField;
			}
			set {
				this.ratingField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool ratingSpecified {
			get {
				return this.ratingFieldSpecified;
			}
			set {
				this.ratingFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public string review {
			get {
				return this.reviewField;
			}
			set {
				this.reviewField = value;
			}
		}
	}
}
