/*
 * Provides number helpers for the factory data model: rounding to six decimals, converting a
 * stored number string to or from document units, and extension methods that cast a FactoryModel's
 * domains to the layout or process model. DocUnitInfo carries the document's length and angle
 * factors and unit suffixes. Each factor defaults to 1 and each suffix to empty, so an untouched
 * DocUnitInfo changes no values.
 */
using WelmeRen.Core.Misc;
using System;
using System.Globalization;

namespace WelmeRen.Core.Data.FactoryDataModel
{
  public static class FDMUtils
  {
    #region Public members

    public const string UNITSTYPE_LENGTH = "Length";
    public const string UNITSTYPE_ANGLE = "Angularity";
    public const string UNITS_FORMAT = "{0:0.####}";
    public const string UNITSTYPE_UNITLESS = "Unitless";

    /// <summary>
    /// Magnitudes below 1e-6 become exactly 0.0; other values are rounded to six decimals with
    /// midpoints away from zero, e.g. 1.23456789 becomes 1.234568 and 5e-7 becomes 0.0.
    /// </summary>
    public static double GetFDMRoundedValue(double value)
    {
      if (Math.Abs(value) < 1e-6)
      {
        return 0.0;
      }
      return Math.Round(value, 6, MidpointRounding.AwayFromZero);
    }

    public static string GetValueStringByUnitType(
      string stringValue, 
      string unitsType, 
      bool dataModelToDocument, 
      bool includeUnits, 
      DocUnitInfo docUnitInfo)
    {
      double value = 0;
      // The input is parsed with the invariant culture in both directions; a string that does not
      // parse comes back unchanged.
      if (!double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        return stringValue;
      }

      double unitFactor = 1.0;

      string unitsString = string.Empty;

      // Unit types are matched with ordinal equality against the constants, so the angle type must
      // be "Angularity"; an unknown type returns the input unchanged, without units even when
      // includeUnits is set.
      if (unitsType == UNITSTYPE_LENGTH)
      {
        unitFactor = docUnitInfo.DocLengthUnitFactor;
        unitsString = docUnitInfo.DocLengthUnitString;
      }
      else if (unitsType == UNITSTYPE_ANGLE)
      {
        unitFactor = docUnitInfo.DocAngleUnitFactor;
        unitsString = docUnitInfo.DocAngleUnitString;
      }
      else if (unitsType == UNITSTYPE_UNITLESS)
      {
        unitFactor = 1.0;
        unitsString = string.Empty;
      }
      else
      {
        return stringValue;
      }

      // Model to document divides by the factor and document to model multiplies: with factor
      // 25.4, "254" becomes 10 and "10" becomes 254; a zero factor gives Infinity or NaN, not an
      // exception.
      if (dataModelToDocument)
      {
        value = value / unitFactor;
      }
      else
      {
        value = value * unitFactor;
      }

      string valueAndUnits = string.Empty;
      if (dataModelToDocument)
      {
        valueAndUnits = string.Format(CultureInfo.CurrentCulture, UNITS_FORMAT, value);
      }
      else
      {
        valueAndUnits = value.ToString(CultureInfo.InvariantCulture);// Keep all the double precision
      }
      // The suffix is appended directly, with no space; unitless values get an empty suffix.
      if (includeUnits)
      {
        valueAndUnits += unitsString;
      }

      return valueAndUnits;
    }

    /// <summary>
    /// Returns null when LayoutDomain is not a FactoryLayoutModel; a null fdm throws
    /// NullReferenceException when LayoutDomain is read.
    /// </summary>
    public static FactoryLayoutModel GetLayoutModel(this FactoryModel fdm)
    {
      return fdm.LayoutDomain as FactoryLayoutModel;
    }

    public static FactoryProcessModel GetProcessModel(this FactoryModel fdm)
    {
      return fdm.ProcessDomain as FactoryProcessModel;
    }

    #endregion // Public members
  }

  #region Helper classes

  public class DocUnitInfo
  {
    private string _docLengthUnitString = string.Empty;
    public string DocLengthUnitString
    {
      get { return _docLengthUnitString; }
      set { _docLengthUnitString = value; }
    }

    private double _docLengthUnitFactor = 1.0;
    public double DocLengthUnitFactor
    {
      get { return _docLengthUnitFactor; }
      set { _docLengthUnitFactor = value; }
    }
    private string _docAngleUnitString = string.Empty;
    public string DocAngleUnitString
    {
      get { return _docAngleUnitString; }
      set { _docAngleUnitString = value; }
    }

    private double _docAngleUnitFactor = 1.0;
    public double DocAngleUnitFactor
    {
      get { return _docAngleUnitFactor; }
      set { _docAngleUnitFactor = value; }
    }
  }

  #endregion // Helper classes
}
