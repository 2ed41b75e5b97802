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
	public class RatingAndReviews : Content {
		
		private double averageRatingField;
		
		private bool averageRatingFieldSpecified;
		
		private double averageRatingInReviewField;
		
		private bool averageRatingInReviewFieldSpecified;
		
		private long numberOfCommentsField;
		
		private bool numberOfCommentsFieldSpecified;
		
		private long numberOfCommentsInReviewField;
		
		private bool numberOfCommentsInReviewFieldSpecified;
		
		private long numberOfRatingsField;
		
		private bool numberOfRatingsFieldSpecified;
		
		private long numberOfRatingsInReviewField;
		
		private bool numberOfRatingsInReviewFieldSpecified;
		
		private long numberOfReviewsField;
		
		private bool numberOfReviewsFieldSpecified;
		
		private long numberOfReviewsInReviewField;
		
		private bool numberOfReviewsInReviewFieldSpecified;

		/// <remarks/>
		public double averageRating {
			get {
				return this.averageRatingField;
			}
			set {
				this.averageRatingField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool averageRatingSpecified {
			get {
				return this.averageRatingFieldSpecified;
			}
			set {
				this.averageRatingFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public double averageRatingInReview {
			get {
				return this.averageRatingInReviewField;
			}
			set {
				this.averageRatingInReviewField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool averageRatingInReviewSpecified {
			get {
				return this.averageRatingInReviewFieldSpecified;
			}
			set {
				this.averageRatingInReviewFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfComments {
			get {
				return this.numberOfCommentsField;
			}
			set {
				this.numberOfCommentsField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfCommentsSpecified {
			get {
				return this.numberOfCommentsFieldSpecified;
			}
			set {
				this.numberOfCommentsFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfCommentsInReview {
			get {
				return this.numberOfCommentsInReviewField;
			}
			set {
				this.numberOfCommentsInReviewField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfCommentsInReviewSpecified {
			get {
				return this.numberOfCommentsInReviewFieldSpecified;
			}
			set {
				this.numberOfCommentsInReviewFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfRatings {
			get {
				return this.numberOfRatingsField;
			}
			set {
				this.numberOfRatingsField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfRatingsSpecified {
			get {
				return this.numberOfRatingsFieldSpecified;
			}
			set {
				this.numberOfRatingsFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfRatingsInReview {
			get {
				return this.numberOfRatingsInReviewField;
			}
			set {
				this.numberOfRatingsInReviewField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfRatingsInReviewSpecified {
			get {
				return this.numberOfRatingsInReviewFieldSpecified;
			}
			set {
				this.numberOfRatingsInReviewFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfReviews {
			get {
				return this.numberOfReviewsField;
			}
			set {
				this.numberOfReviewsField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfReviewsSpecified {
			get {
				return this.numberOfReviewsFieldSpecified;
			}
			set {
				this.numberOfReviewsFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		public long numberOfReviewsInReview {
			get {
				return this.numberOfReviewsInReviewField;
			}
			set {
				this.numberOfReviewsInReviewField = value;
			}
		}
		
		/// <remarks/>
		[XmlIgnoreAttribute()]
		public bool numberOfReviewsInReviewSpecified {
			get {
				return this.numberOfReviewsInReviewFieldSpecified;
			}
			set {
				this.numberOfReviewsInReviewFieldSpecified = value;
			}
		}
	}
}
