/*
 * Abstract base for turning chain segments, holding an angle, set directly or resolved from the
 * "Angle" segment parameter, and a rotation direction read from the "clockwise" XML attribute.
 * Subclasses override the start and end length deductions, which default to zero, and add their
 * own published parameter values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace WelmeRen.Core.AssetChaining
{
	public abstract class TurnSegment : ChainSegment
	{
		#region "Content"
		private const string ANGLE_PARAMETER_NAME = "Angle";
		#endregion
		#region "Fields"
		private double? m_angle = null;
		#endregion
		#region "Constructors"
		protected TurnSegment()
		{
		}

		protected TurnSegment(TurnSegment source) : base(source)
		{
			this.m_angle = source.m_angle;
			this.ClockWiseText = source.ClockWiseText;
		}
		#endregion
		#region "Properties"
		public virtual double StartSideLengthDeduction
		{
			get { return 0.0; }
		}
		public virtual double EndSideLengthDeduction
		{
			get { return 0.0; }
		}
		[XmlAttribute("clockwise")]
		public string ClockWiseText { get; set; }
		[XmlIgnore]
		public TurnSegmentRotationDirection RotationDirection
		{
			get {
				// Only the exact texts "true" and "false" select a direction; empty text, missing
				// text or anything else, including "True", means Any.
				if (string.IsNullOrEmpty (this.ClockWiseText))
				{
					return TurnSegmentRotationDirection.Any;
				}
				switch (this.ClockWiseText) {
				case "true":
					return TurnSegmentRotationDirection.Clockwise;
				case "false":
					return TurnSegmentRotationDirection.Anticlockwise;
				default:
					return TurnSegmentRotationDirection.Any;
				}
			}
		}
		[XmlIgnore]
		public Parameter AngleParameter
		{
			get {
				return SegmentParameters
					.Where (parameter => parameter.Name == ANGLE_PARAMETER_NAME)
					.Single();
			}
		}
		[XmlIgnore]
		public double Angle
		{
			get {
				// A set angle takes precedence over the parameter and is kept by the copy
				// constructor.
				if (m_angle.HasValue) {
					return m_angle.Value;
				}
				return AngleParameter.InternalValue;
			}
			set { m_angle = value; }
		}
		#endregion
		#region "Methods"
		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get {
				// Adds the effective angle under "Segment.Angle"; subclasses call this first and
				// then add their own keys.
				var result = base.ParameterValueExpressions;
				result.Add ("Segment.Angle",
					this.Angle.ToString (System.Globalization.CultureInfo.InvariantCulture));
				return result;
			}
		}
		#endregion
	}
}
