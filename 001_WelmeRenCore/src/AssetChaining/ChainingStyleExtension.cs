using System;
using System.Linq;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Utilities;
using WelmeRen.Linq;

namespace WelmeRen.Core.AssetChaining
{
	/// <summary>
	/// Provides an assist class to manipulate chaining style instance
	/// </summary>
	public static class ChainingStyleExtension
	{
		/// <summary>
		/// Indicate whether the chaining style supports arc segment specification
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>True for supporting arc</returns>
		public static bool AllowArcSegments(this ChainingStyle chainStyle)
		{
			// Arc support is decided purely by the presence of an arc or extended arc template
			// that yields a radius.
			return GetTurnSegmentRadius(chainStyle).HasValue;
		}
		
		/// <summary>
		/// Minimum length of line segment specification
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>Returns 0 for inapplicable</returns>
		public static double GetLineMinimumLength(this ChainingStyle chainStyle)
		{
			double minimumLength = 0.0;
			StraightSegment segment = chainStyle.StraightSegmentTemplate;
			if (segment != null)
			{
				// Returns only the lower bound; the length upper bound is not checked here.
				minimumLength = segment.LengthParameter.InternalMinValue;
			}

			return minimumLength;
		}

		/// <summary>
		/// Minimum angle of arc supported by both ArcTurnSegment and
		/// ExtendedArcTurnSegment
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>Null for inapplicable</returns>
		public static double? GetArcMinimumAngle(this ChainingStyle chainStyle)
		{
			double? minAngle = null;

			ArcTurnSegment[] arcSegments = chainStyle.GetTurnSegmentTemplate<ArcTurnSegment>();

			if (arcSegments != null && !arcSegments.IsEmpty())
			{
				// Because the lookup matches subclasses, take the first template that is a plain arc.
				ArcTurnSegment plainArc = arcSegments.FirstOrDefault(s => !(s is ExtendedArcTurnSegment));
				if (plainArc != null)
				{
					minAngle = plainArc.AngleParameter.InternalMinValue;
				}
			}

			ExtendedArcTurnSegment[] extendedArcSegments = chainStyle.GetTurnSegmentTemplate<ExtendedArcTurnSegment>();
			if (extendedArcSegments != null && !extendedArcSegments.IsEmpty())
			{
				if (!minAngle.HasValue)
				{
					// Only ExtendedArcTurnSegment exists
					minAngle = extendedArcSegments[0].AngleParameter.InternalMinValue;
				}
				else
				{
					// Keep the range supported by both
					minAngle = Math.Max(minAngle.Value, extendedArcSegments[0].AngleParameter.InternalMinValue);
				}
			}

			return minAngle;
		}

		/// <summary>
		/// Maximum angle of arc supported by both ArcTurnSegment and
		/// ExtendedArcTurnSegment
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>Null for inapplicable</returns>
		public static double? GetArcMaximumAngle(this ChainingStyle chainStyle)
		{
			double? maxAngle = null;

			ArcTurnSegment[] arcSegments = chainStyle.GetTurnSegmentTemplate<ArcTurnSegment>();

			if (arcSegments != null && !arcSegments.IsEmpty())
			{
				// Because the lookup matches subclasses, take the first template that is a plain arc.
				ArcTurnSegment plainArc = arcSegments.FirstOrDefault(s => !(s is ExtendedArcTurnSegment));
				if (plainArc != null)
				{
					maxAngle = plainArc.AngleParameter.InternalMaxValue;
				}
			}

			ExtendedArcTurnSegment[] extendedArcSegments = chainStyle.GetTurnSegmentTemplate<ExtendedArcTurnSegment>();
			if (extendedArcSegments != null && !extendedArcSegments.IsEmpty())
			{
				if (!maxAngle.HasValue)
				{
					// Only ExtendedArcTurnSegment exists
					maxAngle = extendedArcSegments[0].AngleParameter.InternalMaxValue;
				}
				else
				{
					// Keep the range supported by both
					maxAngle = Math.Min(maxAngle.Value, extendedArcSegments[0].AngleParameter.InternalMaxValue);
				}
			}

			return maxAngle;
		}
		
		/// <summary>
		/// Gets radius value of turn segment
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>It is possible that chaining style does not support turn. Returns
		/// null for inapplicable</returns>
		public static double? GetTurnSegmentRadius(this ChainingStyle chainStyle)
		{
			double? radius = null;

			ArcTurnSegment[] arcSegments = chainStyle.GetTurnSegmentTemplate<ArcTurnSegment>();

			if (arcSegments != null && !arcSegments.IsEmpty())
			{
				// A plain arc template's radius takes precedence over any extended arc radius.
				radius = (arcSegments.FirstOrDefault(s => !(s is ExtendedArcTurnSegment)) ?? arcSegments[0]).Radius;
			}
			else
			{
				ExtendedArcTurnSegment[] extendedArcSegments =
							chainStyle.GetTurnSegmentTemplate<ExtendedArcTurnSegment>();
				if (extendedArcSegments != null && !extendedArcSegments.IsEmpty())
				{
					radius = extendedArcSegments[0].Radius;
				}
			}

			return radius;
		}

		/// <summary>
		/// A trick indicating the deduction length for line segment to connect
		/// existing turn segment
		/// </summary>
		/// <param name="chainStyle"></param>
		/// <returns>Returns 0 for inapplicable</returns>
		public static double GetStraightTurnDeduction(this ChainingStyle chainStyle)
		{
			StraightTurnSegment[] segments = chainStyle.GetTurnSegmentTemplate<StraightTurnSegment>();

			if (segments != null && !segments.IsEmpty())
			{
				// Uses the larger of the two leg minimums, e.g. 200 and 300 give 300, so both legs
				// fit within one deduction.
				return Math.Max(segments[0].Length1Parameter.InternalMinValue, segments[0].Length2Parameter.InternalMinValue);
			}

			return 0.0;
		}

		/// <summary>
		/// Tangent length of the arc plus the larger extension. Angle is in radians; throws when
		/// the style has no radius. Example: radius 1000 at 90 degrees gives tan(45°)*1000 = 1000,
		/// plus extensions 50 and 80 gives 1080.
		/// </summary>
		public static double GetArcTurnDeduction(this ChainingStyle chainStyle, double angle)
		{
			double? radius = chainStyle.GetTurnSegmentRadius();

			// Formula used to calculate tangent length of arc object
			double deduct = Math.Tan(Math.Abs(angle) / 2) * radius.Value;

			ExtendedArcTurnSegment[] extendedArcSegments = chainStyle.GetTurnSegmentTemplate<ExtendedArcTurnSegment>();
			if (extendedArcSegments != null && !extendedArcSegments.IsEmpty())
			{
				// Add the longer extension of the extended arc
				deduct += Math.Max(extendedArcSegments[0].Extend1, extendedArcSegments[0].Extend2);
			}

			return deduct;
		}

		/// <summary>
		/// Gets total deduction length between two connecting lines, both of
		/// which are bordering to a turn segment
		/// </summary>
		/// <param name="chainStyle">Chain style</param>
		/// <param name="angleBetweenTwoLine">Angle formed by two turning lines</param>
		/// <returns>Deduction length</returns>
		public static double GetTurnConnectionDeduction(this ChainingStyle chainStyle, double angleBetweenTwoLine)
		{
			double deduction = 0.0;

			// Collinear lines need no turn piece, so this also avoids UseStraightTurn throwing for
			// styles without turns.
			if (angleBetweenTwoLine.EqualsWithTolerance(0.0))
			{
				// Two sequential lines are co-incident
				return deduction;
			}

			if (chainStyle.UseStraightTurn)
			{
				deduction = chainStyle.GetStraightTurnDeduction();
			}
			else
			{
				deduction = chainStyle.GetArcTurnDeduction(angleBetweenTwoLine);
			}

			return deduction;
		}
	}
}
