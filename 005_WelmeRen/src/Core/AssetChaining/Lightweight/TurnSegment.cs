using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using WelmeRen.Core.AssetChaining.Lightweight;
using WelmeRen.Core.Utilities;

namespace WelmeRen.Core.AssetChaining.Lightweight
{
    /// <summary>
    /// Numeric values are significant: Clockwise and Anticlockwise are +1 and -1, so the sign can
    /// act as a rotation multiplier, and Any is 0.
    /// </summary>
    public enum TurnSegmentRotationDirection
    {
        Clockwise = 1, // indicates rotating around a vector of up direction
        Anticlockwise = -1, // indicates rotating around a vector of down direction
        Any = 0
    }

    public enum TurnType
    {
        ArcTurn,
        StraightTurn, // right angle turn
        ExtendedArcTurn
    }

    public abstract class TurnSegment : ChainSegment
    {
        public const string ANGLE_PARAMETER_NAME = "Angle";
        private double? m_angle = null;

        public abstract TurnSegment AutoGenerateCounterpartTurnSegment();

        #region Properties

        #region Non-Serialized Properties

        public virtual double StartSideLengthDeduction
        {
            get { return 0; }
        }

        public virtual double EndSideLengthDeduction
        {
            get { return 0; }
        }

        #endregion

        #region Serialized Properties

        [XmlAttribute("clockwise")]
        public string ClockWiseText { get; set; }

        #endregion

        #region Helpers

        [XmlIgnore]
        public TurnSegmentRotationDirection RotationDirection
        {
            get
            {
                // Null, empty and any text other than exactly "true" or "false" all map to Any, so
                // "True" or "1" from XML is treated as unconstrained.
                if (string.IsNullOrEmpty(ClockWiseText))
                {
                    return TurnSegmentRotationDirection.Any;
                }

                var clockWiseBool = ClockWiseText;
                switch (clockWiseBool)
                {
                    case ("true"):
                        return TurnSegmentRotationDirection.Clockwise;
                    case ("false"):
                        return TurnSegmentRotationDirection.Anticlockwise;
                    default:
                        return TurnSegmentRotationDirection.Any;
                }
            }
        }

        #endregion

        #region Parameters

        [XmlIgnore]
        public Parameter AngleParameter
        {
            get
            {
                // Single throws if SegmentParameters holds no "Angle" parameter or more than one,
                // so each turn segment must carry exactly one.
                return SegmentParameters.Where(parameter => parameter.Name == ANGLE_PARAMETER_NAME).Single();
            }
        }

        [XmlIgnore]
        public double Angle
        {
            // Note: distinguish between "angularity" and "angle" is that "angle" implies a range of 360 degrees whereas angularity is intended to cover both
            // clockwise and counter-clockwise rotation as well as opposites.

             get
             {
                // An explicitly assigned angle is already in internal units and overrides the
                // parameter, which is converted from its stored unit only when no override exists.
                if (m_angle.HasValue)
                {
                    return (double)m_angle; // Do not convert
                }
                return WelmeRen.Core.Utilities.PropertyUnitConverter.ConvertToInternalValue(AngleParameter.Value,
                     FactoryUnits.GetAngularityUnitByShortName(AngleParameter.Unit));
             }

            set { m_angle = value;}
        }

        [XmlIgnore]
        public override Dictionary<string, string> ParameterValueExpressions
        {
            get
            {
                var baseDictionary = base.ParameterValueExpressions;
                // Invariant culture keeps the decimal separator a period, so 90.5 is written as
                // "90.5" and never "90,5" on any machine locale. Add throws if the base dictionary
                // already has "Segment.Angle".
                baseDictionary.Add("Segment.Angle", Angle.ToString(System.Globalization.CultureInfo.InvariantCulture) + ANGULARITY_INTERNAL_UNIT_DISPLAY);
                return baseDictionary;
            }
        }
        #endregion

        #endregion

        #region Constructor

        protected TurnSegment()
        {
        }

        protected TurnSegment(TurnSegment source)
            : base(source)
        {
            // The angle override and the clockwise text are copied here; a source with no override leaves the copy
            // reading its angle from the parameters again.
            m_angle = source.m_angle;
            ClockWiseText = source.ClockWiseText;
        }
        #endregion
    }
}
