/*
 * Holds the options for publishing a 2D DWG from an Inventor model, and saves and loads them as
 * XML through SerializableUtil. The constructor sets a baseline. ConstructDefault2DOptions builds
 * on that baseline for one family: it takes the font values from the current AnnotationSettings.
 * When the family's component folder holds a PublishSettings.xml with 2D publishing turned on, it
 * also takes the sketch, the representations and the view style from that file.
 * Save2dDwgOptionsToXml and Load2dDwgOptionsFromXml form a write/read pair on one path.
 */
using System;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Settings;
using WelmeRen.Utils;
using Inventor;

namespace WelmeRen.Core.Dwg
{
    /// <summary>
    /// In recent exposition of Publish2dDWG functionally user may open an Inventor drawing to specify 2d dwg publish option parameters.
    /// In order to keep user settings the Publish2dDWGOptions object used and to save\restore 2d drawings options into XML file.
    /// </summary>
    public class Publish2dDWGOptions
    {
        /// <summary>
        /// These are the baseline values. ConstructDefault2DOptions can change only the view style
        /// among them, so a family's defaults keep AssetPublishing on, the front orientation and a
        /// scale of 0.1 unless a caller sets them later.
        /// </summary>
        public Publish2dDWGOptions()
        {
            AssetPublishing = true;
            ViewOrientation = ViewOrientationTypeEnum.kFrontViewOrientation;
            ViewStyle = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle;
            Scale = 0.1;
            
        }

        public bool AssetPublishing { get; set; }
        public ViewOrientationTypeEnum ViewOrientation { get; set; }
        /// <summary>
        /// ConstructDefault2DOptions sets the three representation names to empty strings when no
        /// settings file supplies them. The other string properties stay null in that case.
        /// </summary>
        public string ViewPositionalRepresentation { get; set; }
        public string ViewDesignViewRepresentation { get; set; }
        public string ViewLODRepresentation { get; set; }
        /// <summary>
        /// This is set only when the family's settings select generation from a sketch and name
        /// one; otherwise it stays null.
        /// </summary>
        public string ViewSketchName { get; set; }
        public DrawingViewStyleEnum ViewStyle { get; set; }
        public double Scale { get; set; }
        public Guid FamilyId { get; set; }
        public string AssetName { get; set; }
        public string FamilyThumbnailName { get; set; }
        public string AssetModelFileName { get; set; }
        public string AssetFamilyFolder { get; set; }
        public string AssetVariantName { get; set; }
        public string AssetVariantBaseFileName { get; set; }
        public string AssetOutputDWGFileName { get; set; }
        public string AssetVariantDwgTemplateName { get; set; }
        public string AnnotationFontName { get; set; }
        public double AnnotationFontHeightValue { get; set; }
        public bool   AnnotationDescriptorOnFloor { get; set; }
        public bool AnnotationAssetTagOnFloor { get; set; }

        /// <summary>
        /// Writes this instance to the given path with the read-write XML settings.
        /// Load2dDwgOptionsFromXml reads the result back.
        /// </summary>
        public void Save2dDwgOptionsToXml(string xmlFilePath)
        {
            SerializableUtil.Save(this, xmlFilePath, SerializableUtil.XmlSettings.ForReadWrite);
        }

        /// <summary>
        /// Builds a new instance from a file written by Save2dDwgOptionsToXml.
        /// </summary>
        public static Publish2dDWGOptions Load2dDwgOptionsFromXml(string xmlFilePath)
        {
            return SerializableUtil.Load<Publish2dDWGOptions>(xmlFilePath);
        }

        /// <summary>  
        ///   Constructs the Defaults for 2D Publish Options.  </summary>
        public static Publish2dDWGOptions ConstructDefault2DOptions(Family family)
        {
            // The font name and height always come from the current annotation settings, never
            // from the family's PublishSettings.xml.
            AnnotationSettings annotationSettings = AnnotationSettings.CurrentSettings;
            var default2DDwgOption = new Publish2dDWGOptions
            {
                FamilyId = family.Id,
                ViewDesignViewRepresentation = "",
                ViewPositionalRepresentation = "",
                ViewLODRepresentation = "",
                AnnotationFontName = annotationSettings.AnnotationFontName,
                AnnotationFontHeightValue = annotationSettings.AnnotationFontHeightValue

            };

            // A family with no component folder gets only the baseline and annotation values, and
            // no file is read.
            if (!string.IsNullOrEmpty(family.ComponentDirectoryPath))
            {
                string publishOptionsXmlFilePath = System.IO.Path.Combine(family.ComponentDirectoryPath, "PublishSettings.xml");
                System.IO.FileInfo publishOpitonsXmlFileInfo = new System.IO.FileInfo(publishOptionsXmlFilePath);
                if (publishOpitonsXmlFileInfo.Exists)
                {
                    // The file is opened read-only and shared for reading, so other readers can
                    // have it open at the same time. The using block closes the stream once the
                    // settings are loaded.
                    using (var reader = new System.IO.FileStream(publishOptionsXmlFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        PublishSettings publishSettings = SerializableUtil.Load<WelmeRen.Core.AssetPublish.Objects.PublishSettings>(reader);

                        // When 2D publishing is off in the file, none of its values are applied,
                        // the view style included.
                        if (publishSettings.IsPublish2D)
                        {
                            // The sketch name is used only in the FromSketch generation mode; a
                            // sketch named under any other mode is ignored.
                            if (publishSettings.Generate2D == AssetPublish.Objects.Generate2D.FromSketch && !string.IsNullOrEmpty(publishSettings.Sketch))
                            {
                                default2DDwgOption.ViewSketchName = publishSettings.Sketch;
                            }
                            // A null or empty representation name in the file leaves the
                            // empty-string default in place.
                            if (!string.IsNullOrEmpty(publishSettings.DesignViewRepresentation))
                            {
                                default2DDwgOption.ViewDesignViewRepresentation = publishSettings.DesignViewRepresentation;
                            }
                            if (!string.IsNullOrEmpty(publishSettings.PositionalRepresentation))
                            {
                                default2DDwgOption.ViewPositionalRepresentation = publishSettings.PositionalRepresentation;
                            }
                            if (!string.IsNullOrEmpty(publishSettings.LevelOfDetailRepresentation))
                            {
                                default2DDwgOption.ViewLODRepresentation = publishSettings.LevelOfDetailRepresentation;
                            }
                            // The style is always taken from the file once 2D publishing is on.
                            default2DDwgOption.ViewStyle = publishSettings.DrawingViewStyle;
                        }
                    }
                }
            }
            return default2DDwgOption;
        }
    }
}
