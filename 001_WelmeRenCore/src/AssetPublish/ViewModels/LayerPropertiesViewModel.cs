/*
 * Edits the layer a published asset is placed on: a name and a color, shown through a brush,
 * checked through IDataErrorInfo and IsDataValid. A protected constructor seeds the fields from an
 * existing FactoryLayer, or turns automatic layering off when none is given.
 * ImportLayersFromDefaultLayerFile reads a path from LayerSettings, fills Layers from a CSV file
 * or through the overridable DWG import, and sets the tooltip to match. Selecting a layer copies
 * its name and color into LayerName and LayerColor, and LayerProperty turns them back into a new
 * FactoryLayer when automatic layering is on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Text.RegularExpressions;
using WelmeRen.Core.Data.AssetService.Objects;
using WelmeRen.Utils.Wpf.MvvmFoundation;
using WelmeRen.Core.Settings;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using WelmeRen.Core.Properties;

namespace WelmeRen.Core.AssetPublish.ViewModels
{
    public class LayerPropertiesViewModel : ObservableObject, IDataErrorInfo
    {

        /// <summary>
        /// Starts true only when the constructor receives a layer; the public setter raises a
        /// notification only when the value really changes.
        /// </summary>
        private bool m_defineAutomaticLayering;
        private ObservableCollection<FactoryLayer> m_layers = new ObservableCollection<FactoryLayer>();

        private string m_layerName;

        private FactoryLayerColor m_layerColor;

        private SolidColorBrush m_layerColorBrush;

        private FactoryLayer m_selectedLayer;

        private const string DWGEXT = ".dwg";
        private const string DWTEXT = ".dwt";
        private const string CSVEXT = ".csv";

        /// <summary>
        /// Meant for derived classes. With a null layer, LayerName stays null and the color is a
        /// default FactoryLayerColor, so LayerColorBrush is still built.
        /// </summary>
        protected LayerPropertiesViewModel(FactoryLayer layer)
        {
            m_defineAutomaticLayering = layer != null;

            if (m_defineAutomaticLayering)
            {
                this.LayerName = layer.LayerName;

                this.LayerColor = layer.LayerColor;
            }
            else
            {
                this.LayerColor = new FactoryLayerColor();
            }

        }

        public bool DefineAutomaticLayering
        {
            get { return m_defineAutomaticLayering; }
            set
            {
                if (m_defineAutomaticLayering != value)
                {
                    m_defineAutomaticLayering = value;
                    OnPropertyChanged("DefineAutomaticLayering");
                }
            }
        }

        public string SelectLayerTooltip
        {
            get;
            set;
        }

        public ObservableCollection<FactoryLayer> Layers
        {
            get { return m_layers; }
            private set
            {
                m_layers = value;
                OnPropertyChanged("Layers");
            }
        }

        /// <summary>
        /// Setting null keeps the current LayerName and LayerColor. Otherwise both are overwritten,
        /// and the color is a new FactoryLayerColor built from the layer's color rather than the
        /// layer's own object.
        /// </summary>
        public FactoryLayer SelectedLayer
        {
            get { return m_selectedLayer; }
            set
            {
                m_selectedLayer = value;
                OnPropertyChanged("SelectedLayer");

                if (m_selectedLayer != null)
                {
                    LayerName = m_selectedLayer.LayerName;
                    LayerColor = new FactoryLayerColor(m_selectedLayer.LayerColor);
                }
            }
        }

        public string LayerName
        {
            get { return m_layerName; }
            set
            {
                m_layerName = value;
                OnPropertyChanged("LayerName");
            }
        }

        public SolidColorBrush LayerColorBrush
        {
            get { return m_layerColorBrush; }
            set
            {
                m_layerColorBrush = value;
                OnPropertyChanged("LayerColorBrush");
            }
        }  

        /// <summary>
        /// Each assignment rebuilds LayerColorBrush from Red, Green and Blue, so bindings to the
        /// brush refresh; no notification is raised for LayerColor itself.
        /// </summary>
        public FactoryLayerColor LayerColor
        {
            get { return m_layerColor; }
            set
            {
                m_layerColor = value;

                LayerColorBrush = new SolidColorBrush(Color.FromRgb(m_layerColor.Red, m_layerColor.Green, m_layerColor.Blue));

            }

        }

        /// <summary>
        /// Returns null when automatic layering is off; otherwise a new layer with the name
        /// trimmed, so "  Walls " becomes "Walls". A null LayerName would fail at Trim, and
        /// IsDataValid is false in that case.
        /// </summary>
        public FactoryLayer LayerProperty
        {
            get
            {
                if (!DefineAutomaticLayering)
                {
                    return null;
                }
                else
                {
                    return new FactoryLayer()
                            {
                                LayerName = LayerName.Trim(),
                                LayerColor = LayerColor
                            };
                }
            }
        }

        public bool IsDataValid
        {
            get
            {
                // With layering off any name passes. Otherwise the name must not be blank and must
                // match the pattern, which needs one or more characters and bans backslash, slash,
                // colon, semicolon, question mark, asterisk, angle brackets, bar, comma, equals
                // sign and both quote marks; "Walls-2" passes and "A/B" fails.
                if (!DefineAutomaticLayering)
                {
                    return true;
                }
                else if ((string.IsNullOrWhiteSpace(LayerName)) || (!Regex.IsMatch(LayerName, @"^[^\\/:;?*<>\|,=""']+$")))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reads one layer per line as name, then color index; extra columns are ignored, and lines
        /// that fail a check are skipped without error, so a header such as "Name,Color" is dropped
        /// because "Color" does not parse.
        /// </summary>
        private void ImportLayersFromCSVFile(string csvFilePath)
        {
            // Clearing first raises a Layers notification; if reading throws, Layers stays null
            // because the filled collection is assigned only after the last line.
            Layers = null;
            ObservableCollection<FactoryLayer> lWorking = new ObservableCollection<FactoryLayer>();

            using (StreamReader reader = new StreamReader(csvFilePath))
            {
                string line = reader.ReadLine();

                while (line != null)
                {
                    string[] parts = line.Split(',');

                    if (parts.Length >= 2)
                    {
                        string name = parts[0].Trim();
                        Int16 index;
                        // The name uses the same pattern as IsDataValid, and the index must be 1
                        // to 255. "Walls, 3" gives the name "Walls" and index 3, because
                        // Int16.TryParse accepts surrounding spaces; "Doors,0" and "Doors,300" are
                        // skipped.
                        if ((!string.IsNullOrWhiteSpace(name)) && (Regex.IsMatch(name, @"^[^\\/:;?*<>\|,=""']+$")) && (Int16.TryParse(parts[1], out index) && index > 0 && index < 256))
                        {
                            FactoryLayerColor color = new FactoryLayerColor(index);
                            // The packed value holds red in bits 16 to 23, green in bits 8 to 15
                            // and blue in bits 0 to 7, so 0xFF8000 gives 255, 128, 0. With this
                            // class's GetACADColorIndexRGBValue all three come out 0.
                            int iRGBValue = GetACADColorIndexRGBValue((byte)index);
                            byte red = (byte)((iRGBValue >> 16) & 0xFF);
                            byte green = (byte)((iRGBValue >> 8) & 0xFF);
                            byte blue = (byte)((iRGBValue >> 0) & 0xFF);
                            color.Red = red;
                            color.Green = green;
                            color.Blue = blue;
                            FactoryLayer layer = new FactoryLayer();
                            layer.LayerName = name;
                            layer.LayerColor = color;
                            lWorking.Add(layer);
                        }
                    }

                    //get the next line from the stream
                    line = reader.ReadLine();
                }
            }
            Layers = lWorking;
            return;
        }

        /// <summary>
        /// Does nothing in this class and leaves Layers as it was; ImportLayersFromDefaultLayerFile
        /// calls it for .dwg and .dwt paths, and a derived class can override it.
        /// </summary>
        public virtual void ImportLayersFromDWGFile(string dwgFilePath)
        {
            return;
        }

        // Return the actual value for an ACAD color index
        public virtual int GetACADColorIndexRGBValue(byte colorIndex)
        {
            // Returns 0 for every index here, which decodes to red, green and blue of 0; a derived
            // class can override it.
            return 0;
        }

        /// <summary>
        /// Checks run in order: empty setting, file not found, then the extension compared ignoring
        /// case, so "PLAN.DWG" takes the DWG branch. An unknown extension only sets the tooltip and
        /// returns without selecting anything.
        /// </summary>
        protected void ImportLayersFromDefaultLayerFile()
        {
            string layerFilePath = LayerSettings.CurrentSettings.DefaultLayerFile;
            if (string.IsNullOrEmpty(layerFilePath))
            {
                SelectLayerTooltip = Resource.AssetProperties_Layer_Select_Tooltip1;
            }
            else if (!File.Exists(layerFilePath))
            {
                SelectLayerTooltip = Resource.AssetProperties_Layer_Select_Tooltip2;
            }
            else
            {
                if ((layerFilePath.EndsWith(DWGEXT, StringComparison.CurrentCultureIgnoreCase) || layerFilePath.EndsWith(DWTEXT, StringComparison.CurrentCultureIgnoreCase)))
                {
                    ImportLayersFromDWGFile(layerFilePath);
                    SelectLayerTooltip = string.Format(CultureInfo.CurrentCulture, Resource.AssetProperties_Layer_Select_Tooltip3, Path.GetFileName(layerFilePath));
                }
                else if (layerFilePath.EndsWith(CSVEXT, StringComparison.CurrentCultureIgnoreCase))
                {
                    ImportLayersFromCSVFile(layerFilePath);
                    SelectLayerTooltip = string.Format(CultureInfo.CurrentCulture, Resource.AssetProperties_Layer_Select_Tooltip3, Path.GetFileName(layerFilePath));
                }
                else
                {
                    SelectLayerTooltip = Resource.AssetProperties_Layer_Select_Tooltip4;
                    return;
                }
                // Selects the first imported layer only when no name is set yet, and through
                // SelectedLayer this also fills LayerName and LayerColor; a name given by the
                // constructor is kept.
                if ((string.IsNullOrWhiteSpace(LayerName)) && (m_layers.Count > 0))
                {
                    SelectedLayer = m_layers[0];
                }
            }
        }

        public ICommand SelectColorCommand
        {
            get
            {
                // Each read creates a new RelayCommand bound to SelectColor_Execute.
                return new RelayCommand(SelectColor_Execute);

            }
        }

        /// <summary>
        /// Opens a modal WinForms color dialog with custom colors allowed. Only OK replaces
        /// LayerColor with one built from the chosen R, G and B; Cancel leaves it unchanged.
        /// </summary>
        private void SelectColor_Execute()
        {
            ColorDialog colorDialog = new ColorDialog();
            colorDialog.AllowFullOpen = true;
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                LayerColor = new FactoryLayerColor(colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Always empty; per-property errors come from the indexer.
        /// </summary>
        public string Error
        {
            get { return ""; }
        }

        /// <summary>
        /// Only "LayerName" is checked, with the same rules as IsDataValid but regardless of
        /// DefineAutomaticLayering. Any other property name, or a valid layer name, returns null,
        /// meaning no error.
        /// </summary>
        public string this[string name]
        {
            get
            {
                switch (name)
                {
                    case "LayerName":
                        if (string.IsNullOrWhiteSpace(LayerName))
                        {
                            return Resource.AssetProperties_Layer_LayerNameMissing;
                        }
                        else if (!Regex.IsMatch(LayerName, @"^[^\\/:;?*<>\|,=""']+$"))
                        {
                            return Resource.AssetProperties_Layer_LayerNameInvalid;
                        }

                        break;
                }

                return null;
            }
        }

        #endregion
    }
}
