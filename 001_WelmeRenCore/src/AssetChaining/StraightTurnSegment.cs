/*
 * A turn segment with two straight legs, Length1 at the start and Length2 at the end, each either
 * set directly or resolved from its like-named segment parameter. The two lengths are reported as
 * the start and end length deductions, which the base turn leaves at zero. They are published next
 * to the base turn's angle as "Segment.Length1" and "Segment.Length2".
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace WelmeRen.Core.AssetChaining
{
	public class StraightTurnSegment : TurnSegment
	{
		#region "Content"
		private const string LENGTH1_PARAMETER_NAME = "Length1";
		private const string LENGTH2_PARAMETER_NAME = "Length2";
		#endregion
		#region "Fields"
		private double? m_length1 = null;
		private double? m_length2 = null;
		#endregion
		#region "Constructors"
		public StraightTurnSegment()
		{
		}

		public StraightTurnSegment(StraightTurnSegment source) : base(source)
		{
			this.m_length1 = source.m_length1;
			this.m_length2 = source.m_length2;
		}
		#endregion
		#region "Properties"
		public override double StartSideLengthDeduction
		{
			get { return this.Length1; }
		}
		public override double EndSideLengthDeduction
		{
			get { return this.Length2; }
		}
		[XmlIgnore]
		public Parameter Length1Parameter
		{
			get {
				// Single throws if there is no "Length1" parameter or more than one; the same
				// holds for Length2Parameter.
				return SegmentParameters
					.Where (parameter => parameter.Name == LENGTH1_PARAMETER_NAME)
					.Single();
			}
		}
		[XmlIgnore]
		public Parameter Length2Parameter
		{
			get {
				return SegmentParameters
					.Where (parameter => parameter.Name == LENGTH2_PARAMETER_NAME)
					.Single();
			}
		}
		[XmlIgnore]
		public double Length1
		{
			get {
				// Once a value has been assigned, it shadows the parameter for good, because the
				// setter can only store a number and can never clear it.
				if (m_length1.HasValue) {
					return m_length1.Value;
				}
				return Length1Parameter.InternalValue;
			}
			set { m_length1 = value; }
		}
		[XmlIgnore]
		public double Length2
		{
			get {
				if (m_length2.HasValue) {
					return m_length2.Value;
				}
				return Length2Parameter.InternalValue;
			}
			set { m_length2 = value; }
		}
		#endregion
		#region "Methods"
		public override ChainSegment Clone()
		{
			return new StraightTurnSegment (this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get {
				var result = base.ParameterValueExpressions;
				result.Add ("Segment.Length1",
					this.Length1.ToString (System.Globalization.CultureInfo.InvariantCulture));
				result.Add ("Segment.Length2",
					this.Length2.ToString (	System.Globalization.CultureInfo.InvariantCulture));
				return result;
			}
		}
		#endregion
	}
}
