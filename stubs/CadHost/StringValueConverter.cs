// Stands in for the CAD host's side of the core: converts between the data model's values
// (lengths in mm, angles in degrees) and the display units of the host document that holds the
// instance (the active document when no instance is given).
using System;
using Inventor;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.Interfaces;

namespace CadHost
{
    public class StringValueConverter : IStringValueConverter
    {
        private readonly Application m_application;

        public StringValueConverter(Application application)
        {
            m_application = application;
        }

        public string ValueAsString(object nativeObject, string stringValue, string unitsType, bool dataModelToDocument, bool includeUnits)
        {
            Document document = (nativeObject as LayoutEntity)?.Document ?? nativeObject as Document ?? m_application.ActiveDocument;
            var units = new DocUnitInfo();
            if (document != null)
            {
                UnitsOfMeasure measure = document.UnitsOfMeasure;
                units.DocLengthUnitString = measure.GetStringFromType(UnitsTypeEnum.kDefaultDisplayLengthUnits);
                units.DocLengthUnitFactor = Convert.ToDouble(measure.GetValueFromExpression("1", units.DocLengthUnitString)) * 10;
                units.DocAngleUnitString = measure.GetStringFromType(UnitsTypeEnum.kDefaultDisplayAngleUnits);
                units.DocAngleUnitFactor = Convert.ToDouble(measure.GetValueFromExpression("1", units.DocAngleUnitString)) * 180 / Math.PI;
            }
            return FDMUtils.GetValueStringByUnitType(stringValue, unitsType, dataModelToDocument, includeUnits, units);
        }
    }
}
