/*
 * A straight chain segment whose length is either a value set through Length or, when none is set,
 * the resolved value of its "Length" segment parameter. Clone and the copy constructor carry the
 * set value over.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace WelmeRen.Core.AssetChaining
{
	public class StraightSegment : ChainSegment
	{
		#region "Content"
		private const string LENGTH_PARAMETER_NAME = "Length";
		#endregion
		#region "Fields"
		private double? m_length = null;
		#endregion
		#region "Constructors"
		public StraightSegment()
		{
		}

		public StraightSegment(StraightSegment source) : base(source)
		{
			this.m_length = source.m_length;
		}
		#endregion
		#region "Properties"
		[XmlIgnore]
		public Parameter LengthParameter
		{
			get {
				// Single throws unless exactly one segment parameter is named "Length".
				return SegmentParameters
					.Where (parameter => parameter.Name == LENGTH_PARAMETER_NAME)
					.Single();
			}
		}
		[XmlIgnore]
		public double Length
		{
			get {
				if (m_length.HasValue) {
					return m_length.Value;
				}
				return LengthParameter.InternalValue;
			}
			set { m_length = value; }
		}
		#endregion
		#region "Methods"
		public override ChainSegment Clone()
		{
			return new StraightSegment (this);
		}

		[XmlIgnore]
		public override Dictionary<string, string> ParameterValueExpressions
		{
			get {
				var result = base.ParameterValueExpressions;
				// Publishes the effective length, whether set or resolved; Add throws if the base
				// dictionary already holds this key.
				result.Add ("Segment.Length",
					Length.ToString (System.Globalization.CultureInfo.InvariantCulture));
				return result;
			}
		}
		#endregion
	}
}
