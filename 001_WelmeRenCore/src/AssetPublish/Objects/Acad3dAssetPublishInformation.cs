using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Data.AssetService;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Misc;
using WelmeRen.Core.Utilities;
using WelmeRen.Utils;
using WelmeRen.Utils.Misc;

namespace WelmeRen.Core.AssetPublish.Objects
{
    /// <summary>
    /// Saved as XML next to the DWG made from a 2D block so a later step can build the 3D model;
    /// see TranslatedDWGPathForAssociate3D.
    /// </summary>
    public class Acad3dAssetPublishInformation
    {
        public Acad3dAssetPublishInformation()
        {
            CustomProperties = new Collection<CustomProperty>();
            SimulationProperty = new Collection<CategoryProperty>();
            InstanceProperties = FactoryAssetInstancePropertyModel.Create();
        }


        // **** SOME INFORMATION IS ONLY ADAPTED FOR IVTORIVIEW, NOT FOR FDS *****
        public string AssetName { get; set; }

        public string FamilyId { get; set; }

        public LengthUnit ExtrusionUnit { get; set; }

        public double ExtrusionHeight { get; set; }

        public bool CreateExtrusion { get; set; }

        public bool KeepOriginal3D { get; set; }

        /// <summary>
        /// orignial Acad folder
        /// </summary>
        public string OriginalAssetFoler { get; set; }

        public Collection<CategoryProperty> SimulationProperty { get; set; }

        /// <summary>
        /// Private, so XmlSerializer neither writes nor reads it; it is always empty after loading.
        /// </summary>
        private Collection<CustomProperty> CustomProperties { get; set; }

        public FactoryAssetInstancePropertyModel InstanceProperties { get; set; }

        public FactoryLayer LayerProperty { get; set; }

        /// <summary>
        /// folder path of the temporary working directory for current asset. "...\profile\WelmeRen.Core\BuildWorkingDir\{guid}"
        /// </summary>
        public string WorkingDirectoryPath { get; set; }

        public string DwgFilePath { get; set; }

        /// <summary>
        /// File path of \.temporary\translate3dfrom2d\value.dwg
        /// </summary>
        public string DwgFor3DFilePath { get; set; }

        /// <summary>
        /// Png path of fullpath of value.dwg's thumbnail
        /// </summary>
        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Directory of final Asset
        /// eg. c:\Program Files\Autodesk\Factory Library\Assets\Material Handling\Conveyors,Tracks,and Carts\Conveyor\Straight\
        ///     Straight_Group\Straight\Metric\M04
        /// </summary>
        public string OutputAssetFullPath { get; set; }

        /// <summary>
        /// the path of [Product Folder]/Bin/Translators/Design Visualization. For example: "...\Inventor 2017\Bin\Translators/Design Visualization"
        /// </summary>
        public string AcTranslatorsPath { get; set; }

        /// <summary>
        /// Bounds in the drawing, read along with DocumentUnit.
        /// </summary>
        public double minX { get; set; }
        public double minY { get; set; }

        public double maxX { get; set; }
        public double maxY { get; set; }

        public LengthUnit DocumentUnit { get; set; }

        /// <summary>
        /// Saves the ACAD Document information to an Xml file given it's filename
        /// </summary>
        /// <param name="xmlFilePath">The file path to save the file</param>
        public void SaveAcad3dAssetPublishInformationToXml(string xmlFilePath)
        {
            // Written with the CURRENT XML settings, and read back by
            // LoadAcad3dAssetPublishInformationFromXml.
            SerializableUtil.Save<Acad3dAssetPublishInformation>(this, xmlFilePath, SerializableUtil.XmlSettings.CURRENT);
        }


        /// <summary>
        /// Opens the ACAD Document information from an Xml file given it's filename
        /// </summary>
        /// <param name="xmlFilePath">The file path from where to open the file</param>
        /// <returns>An ACAD Document Object</returns>
        public static Acad3dAssetPublishInformation
            LoadAcad3dAssetPublishInformationFromXml(string xmlFilePath)
        {
            return SerializableUtil.Load<Acad3dAssetPublishInformation>(xmlFilePath);
        }
    }
}
