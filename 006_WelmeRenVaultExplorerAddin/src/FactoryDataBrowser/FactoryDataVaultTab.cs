/*
 * Shows a selected Vault asset or layout as a tree in a WinForms user control, with a level combo
 * box choosing how much detail the tree shows. SelectEntity fetches the custom entity, converts it
 * once into a DataNode tree kept in _rootDataNode, and RefreshUI turns that tree into ViewNodes
 * for the chosen level and fills the DevExpress TreeList, then sets column visibility for that
 * level. Focusing a tree node hands its ViewNode to the WPF property palette and the thumbnail
 * box. The TreeList layout is kept as one XML file per level, and a level change saves the layout
 * under the old level before loading the new level's file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.Explorer.Extensibility;
using Autodesk.DataManagement.Client.Framework.Forms;
using WelmeRen.VaultExplorer.Addin;
using WelmeRen.VaultExplorer.Addin.Properties;

namespace WelmeRen.VaultExplorer.Addin.FactoryDataBrowser
{
    public class FactoryDataVaultTab : UserControl
    {
        /// <summary>
        /// Data tree of the last accepted selection; it stays null until SelectEntity succeeds, and
        /// RefreshUI does nothing while it is null. A rejected selection leaves the previous tree
        /// on screen.
        /// </summary>
        private DataNode _rootDataNode;
        /// <summary>
        /// Level whose layout file is in effect; it lags the combo box until
        /// ShiftSettingsForCurrentLevel catches up, which is what lets the old layout be saved
        /// under the old file name.
        /// </summary>
        private DisplayLevel _currentDisplayLevel;
        private const string SETTINGXML_SUBPATH_FORMAT = "WelmeRenExtension\\{0}LevelSetting.xml";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox level_ComboBox;
        private System.Windows.Forms.SplitContainer main_SplitContainer;
        private System.Windows.Forms.PictureBox thumbnail_PictureBox;
        private DevExpress.XtraTreeList.TreeList structure_TreeList;
        private System.Windows.Forms.SplitContainer description_SplitContainer;
        private System.Windows.Forms.Integration.ElementHost vaultPropertyPaletteHost;
        private WelmeRen.VaultExplorer.Addin.View.VaultPropertyPalette vaultPropertyPalette;

        public FactoryDataVaultTab()
        {
            // InitializeComponent wires SelectedIndexChanged, so InitializeCombox setting index 0
            // already runs the handler. RefreshUI returns at once then because no entity is
            // loaded, which matters because the columns SetTreeListState indexes are only added
            // afterwards by InitializeTreeList.
            InitializeComponent();
            InitializeCombox();
            InitializeTreeList();
        }

        //Public Method
        public void SelectEntity(ISelection entity)
        {
            // Only positive ids of the asset or layout selection types pass; && binds tighter than
            // ||, so the return happens when the type id matches neither of the two.
            if (entity is null || entity.Id <= 0 || entity.TypeId != VaultLibraryMgr.AssetSelectTypeId &&
                entity.TypeId != VaultLibraryMgr.LayoutSelectTypeId)
            {
                return;
            }

            CustEnt custEnt = VaultLinkMgr.GetCustomObjectById(entity.Id);
            if (custEnt is null)
            {
                return;
            }

            IDataToDataNodeConvertor convertor = GetCurrentDataNodeConvertor();
            if (convertor is null)
            {
                return;
            }

            // Conversion to data nodes happens once per selection; a later level change only
            // reruns the view-node step in RefreshUI.
            _rootDataNode = convertor.Convert(custEnt);

            RefreshUI();
        }

        public void LoadInfoTabSettings()
        {
            // Any exception while reading the layout is swallowed, so a failed load leaves the
            // tree layout as it was.
            try
            {
                LoadSettings(SettingsXmlPath);
            }
            catch { }
        }

        public void SaveInfoTabSettings()
        {
            // Any exception while writing is swallowed; the layout is then simply not stored for
            // this level.
            try
            {
                SaveSettings(SettingsXmlPath);
            }
            catch { }
        }


        //Event handler
        private void level_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The layout swap runs before RefreshUI so the per-level column visibility set in
            // SetTreeListState is applied last, after the restored layout.
            ShiftSettingsForCurrentLevel();
            RefreshUI();
        }

        private void structure_TreeList_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            // No node, or a node without a ViewNode tag, clears both the palette and the thumbnail
            // so details of an earlier node are not left showing.
            if (e is null || e.Node is null || e.Node.Tag is null || !(e.Node.Tag is ViewNode))
            {
                vaultPropertyPalette.DataContext = null;
                thumbnail_PictureBox.BackgroundImage = null;
                return;
            }

            ViewNode selectedViewNode = e.Node.Tag as ViewNode;

            // A new view model per focus change; the palette reads it through DataContext.
            vaultPropertyPalette.DataContext = new ViewModel.VaultPropertyPaletteViewModel(selectedViewNode);
            thumbnail_PictureBox.BackgroundImage = selectedViewNode.Thumbnail;
        }

        //Private method 
        private void InitializeCombox()
        {
            // Item order must match DisplayLevel, since the combo index is compared with
            // (int)DisplayLevel throughout. Setting index 0 raises the change handler.
            level_ComboBox.Items.Clear();
            level_ComboBox.Items.Add(Resource.LevelCombox_AssetLevel);
            level_ComboBox.Items.Add(Resource.LevelCombox_ConfigLevel);
            level_ComboBox.Items.Add(Resource.LevelCombox_InstanceLevel);
            level_ComboBox.SelectedIndex = 0;
        }

        private void InitializeTreeList()
        {
            // create and initialize the image collection
            ImageList icons = new ImageList();
            icons.Images.Add(Resource.layout16);    //index : 0
            icons.Images.Add(Resource.asset16);     //index : 1
            icons.Images.Add(Resource.configure16); //index : 2
            icons.Images.Add(Resource.instance16);  //index : 3

            // SetTreeListState toggles these five columns by their position in Columns, so the
            // AddRange order below (name, quantity, key parameters, asset tag, instance
            // properties) must be kept.
            TreeListColumn nameColumn = new TreeListColumn();
            nameColumn.Caption = Resource.StructureTreeList_NameColumn_Name;
            nameColumn.FieldName = "Name";
            // Fixed to the left, the name column stays in view when the other columns scroll
            // horizontally.
            nameColumn.Fixed = DevExpress.XtraTreeList.Columns.FixedStyle.Left;
            nameColumn.MinWidth = 33;
            nameColumn.Name = "nameTreeListColumn";
            nameColumn.Visible = true;
            nameColumn.VisibleIndex = 0;
            nameColumn.Width = 92;

            TreeListColumn quantityColumn = new TreeListColumn();
            quantityColumn.Caption = Resource.StructureTreeList_QuantityColumn_Name;
            quantityColumn.FieldName = "Quantity";
            quantityColumn.Name = "quantityTreeListColumn";
            quantityColumn.Visible = true;
            quantityColumn.VisibleIndex = 1;

            TreeListColumn keyParametersColumn = new TreeListColumn();
            keyParametersColumn.Caption = Resource.StructureTreeList_KeyParametersColumn_Name;
            keyParametersColumn.FieldName = "KeyParameters";
            keyParametersColumn.Name = "keyParametersTreeListColumn";
            keyParametersColumn.Visible = true;
            keyParametersColumn.VisibleIndex = 2;

            TreeListColumn assetTagColumn = new TreeListColumn();
            assetTagColumn.Caption = Resource.StructureTreeList_AssetTagColumn_Name;
            assetTagColumn.FieldName = "Asset Tag";
            assetTagColumn.Name = "assetTagTreeListColumn";
            assetTagColumn.Visible = true;
            assetTagColumn.VisibleIndex = 3;

            TreeListColumn instancePropertiesColumn = new TreeListColumn();
            instancePropertiesColumn.Caption = Resource.StructureTreeList_InstPropertyColumn_Name;
            instancePropertiesColumn.FieldName = "InstanceProperties";
            instancePropertiesColumn.Name = "instancePropertiesTreeListColumn";
            instancePropertiesColumn.Visible = true;
            instancePropertiesColumn.VisibleIndex = 4;

            //set options
            structure_TreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            structure_TreeList.OptionsSelection.EnableAppearanceFocusedRow = true;
            structure_TreeList.OptionsSelection.MultiSelect = false;
            structure_TreeList.OptionsView.ShowIndicator = false;
            structure_TreeList.OptionsMenu.EnableColumnMenu = false;
            structure_TreeList.OptionsMenu.EnableFooterMenu = false;
            structure_TreeList.OptionsCustomization.AllowQuickHideColumns = false;
            structure_TreeList.OptionsNavigation.UseTabKey = false;
            structure_TreeList.OptionsBehavior.Editable = false;

            // connect the columns
            structure_TreeList.Columns.AddRange(new TreeListColumn[]{nameColumn,
            quantityColumn,
            keyParametersColumn,
            assetTagColumn,
            instancePropertiesColumn});

            //Set image collection
            structure_TreeList.SelectImageList = icons;            
        }

        /// <summary>
        /// A new converter is built on every selection.
        /// </summary>
        private IDataToDataNodeConvertor GetCurrentDataNodeConvertor()
        {
            //Only support for Vault
            return new DataToDataNodeVautConvertor();
        }

        private IDataNodeToViewNodeConvertor GetCurrentViewNodeConvertor()
        {
            IDataNodeToViewNodeConvertor convertor = null;
            // Returns null for -1 or any index outside the three levels, and RefreshUI then stops;
            // for example a combo with no selection redraws nothing.
            if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Asset)
            {
                convertor = new DataNodeToViewNodeAssetLevelConvertor();
            }
            else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Config)
            {
                convertor = new DataNodeToViewNodeConfigLevelConvertor();
            }
            else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Instance)
            {
                convertor = new DataNodeToViewNodeInstanceLevelConvertor();
            }

            return convertor;
        }

        /// <summary>
        /// A new instance per refresh; unlike the other converter getters it is public.
        /// </summary>
        public IViewNodeToViewConvertor GetCurrentViewConvertor()
        {
            //Only vault supported
            return new ViewNodeToViewVaultTabConvertor();
        }

        private void RefreshUI()
        {
            if (_rootDataNode is null)
            {
                return;
            }

            IDataNodeToViewNodeConvertor viewNodeConvertor = GetCurrentViewNodeConvertor();
            if (viewNodeConvertor is null)
            {
                return;
            }

            IViewNodeToViewConvertor viewConvertor = GetCurrentViewConvertor();
            if (viewConvertor is null)
            {
                return;
            }

            // The level converter builds the ViewNode tree from the shared data tree, then the
            // view converter writes it into structure_TreeList; SetTreeListState runs after so
            // visibility and expansion apply to the freshly filled tree.
            ViewNode rootViewNode = viewNodeConvertor.Convert(_rootDataNode);
            viewConvertor.Convert(rootViewNode, structure_TreeList);
            SetTreeListState();
        }

        private void SetTreeListState()
        {
            // Levels show progressively more columns: Asset shows name and quantity, Config adds
            // key parameters, Instance shows all five. Any other index leaves visibility unchanged
            // but still expands every node.
            if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Asset)
            {
                structure_TreeList.Columns[0].Visible = true;
                structure_TreeList.Columns[1].Visible = true;
                structure_TreeList.Columns[2].Visible = false;
                structure_TreeList.Columns[3].Visible = false;
                structure_TreeList.Columns[4].Visible = false;
            }
            else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Config)
            {
                structure_TreeList.Columns[0].Visible = true;
                structure_TreeList.Columns[1].Visible = true;
                structure_TreeList.Columns[2].Visible = true;
                structure_TreeList.Columns[3].Visible = false;
                structure_TreeList.Columns[4].Visible = false;
            }
            else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Instance)
            {
                structure_TreeList.Columns[0].Visible = true;
                structure_TreeList.Columns[1].Visible = true;
                structure_TreeList.Columns[2].Visible = true;
                structure_TreeList.Columns[3].Visible = true;
                structure_TreeList.Columns[4].Visible = true;
            }

            structure_TreeList.ExpandAll();
        }

        private void LoadSettings(string filePath)
        {
            // With no file yet for this level, such as on first use, the current layout is kept.
            if (!File.Exists(filePath))
            {
                return;
            }

            structure_TreeList.RestoreLayoutFromXml(filePath);
        }

        private void SaveSettings(string filePath)
        {
            // When absent, the folder and an empty file are created first; the stream from
            // File.Create is disposed at once so the file handle is released before
            // SaveLayoutToXml writes to the path.
            if (!File.Exists(filePath))
            {
                FileInfo settingXmlFileInfo = new FileInfo(filePath);
                if (!Directory.Exists(settingXmlFileInfo.DirectoryName))
                {
                    Directory.CreateDirectory(settingXmlFileInfo.DirectoryName);
                }
                File.Create(filePath).Dispose();
            }

            structure_TreeList.SaveLayoutToXml(filePath);
        }

        private void ShiftSettingsForCurrentLevel()
        {
            // Re-selecting the level already in effect neither saves nor reloads the layout.
            if (_currentDisplayLevel == SelectedDisplayLevel)
            {
                return;
            }

            // Order matters: the save uses SettingsXmlPath built from the old level, then the
            // field moves on, then the load reads the new level's file. Example: Asset to Config
            // saves AssetLevelSetting.xml and loads ConfigLevelSetting.xml.
            SaveInfoTabSettings();
            _currentDisplayLevel = SelectedDisplayLevel;
            LoadInfoTabSettings();
        }

        private DisplayLevel SelectedDisplayLevel
        {
            get
            {
                if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Asset)
                {
                    return DisplayLevel.Asset;
                }
                else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Config)
                {
                    return DisplayLevel.Config;
                }
                else if (level_ComboBox.SelectedIndex == (int)DisplayLevel.Instance)
                {
                    return DisplayLevel.Instance;
                }

                // Falls back to Asset for -1 or any index outside the three levels.
                return DisplayLevel.Asset;
            }
        }

        private string SettingsXmlPath
        {
            get
            {
                // Uses the level last applied, not the combo box selection. The enum name is
                // formatted in, so Asset gives "WelmeRenExtension\AssetLevelSetting.xml"
                // under the application folder, one file per level.
                return Path.Combine(ApplicationConfiguration.ApplicationFolderPath.FullPath, string.Format(SETTINGXML_SUBPATH_FORMAT, _currentDisplayLevel));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the combo box above a split with the tree on the left and, on the right, a
        /// horizontal split holding the thumbnail above the WPF property palette hosted through
        /// ElementHost. The thumbnail's resource image shows until a node focus change replaces or
        /// clears it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FactoryDataVaultTab));
            this.level_ComboBox = new System.Windows.Forms.ComboBox();
            this.main_SplitContainer = new System.Windows.Forms.SplitContainer();
            this.structure_TreeList = new DevExpress.XtraTreeList.TreeList();
            this.vaultPropertyPaletteHost = new System.Windows.Forms.Integration.ElementHost();
            this.vaultPropertyPalette = new WelmeRen.VaultExplorer.Addin.View.VaultPropertyPalette();
            this.description_SplitContainer = new System.Windows.Forms.SplitContainer();
            this.thumbnail_PictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.main_SplitContainer)).BeginInit();
            this.main_SplitContainer.Panel1.SuspendLayout();
            this.main_SplitContainer.Panel2.SuspendLayout();
            this.main_SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.structure_TreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.description_SplitContainer)).BeginInit();
            this.description_SplitContainer.Panel1.SuspendLayout();
            this.description_SplitContainer.Panel2.SuspendLayout();
            this.description_SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail_PictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // level_ComboBox
            // 
            this.level_ComboBox.FormattingEnabled = true;
            this.level_ComboBox.Location = new System.Drawing.Point(3, 3);
            this.level_ComboBox.Name = "level_ComboBox";
            this.level_ComboBox.Size = new System.Drawing.Size(121, 21);
            this.level_ComboBox.TabIndex = 0;
            this.level_ComboBox.SelectedIndexChanged += new System.EventHandler(this.level_ComboBox_SelectedIndexChanged);
            // 
            // main_SplitContainer
            // 
            this.main_SplitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.main_SplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.main_SplitContainer.Location = new System.Drawing.Point(3, 30);
            this.main_SplitContainer.Name = "main_SplitContainer";
            this.main_SplitContainer.Panel1.Controls.Add(this.structure_TreeList);
            this.main_SplitContainer.Panel2.Controls.Add(this.description_SplitContainer);
            this.main_SplitContainer.Size = new System.Drawing.Size(803, 408);
            this.main_SplitContainer.SplitterDistance = 640;
            this.main_SplitContainer.TabIndex = 1;
            // 
            // structure_TreeList
            // 
            this.structure_TreeList.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.structure_TreeList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.structure_TreeList.Location = new System.Drawing.Point(0, 0);
            this.structure_TreeList.Name = "structure_TreeList";
            this.structure_TreeList.Size = new System.Drawing.Size(638, 406);
            this.structure_TreeList.TabIndex = 0;
            this.structure_TreeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.structure_TreeList_FocusedNodeChanged);
            // 
            // vaultPropertyPaletteHost
            // 
            this.vaultPropertyPaletteHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vaultPropertyPaletteHost.Location = new System.Drawing.Point(0, 0);
            this.vaultPropertyPaletteHost.Name = "vaultPropertyPaletteHost";
            this.vaultPropertyPaletteHost.Size = new System.Drawing.Size(157, 349);
            this.vaultPropertyPaletteHost.TabIndex = 1;
            this.vaultPropertyPaletteHost.Text = "elementHost1";
            this.vaultPropertyPaletteHost.Child = this.vaultPropertyPalette;
            // 
            // description_SplitContainer
            // 
            this.description_SplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.description_SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.description_SplitContainer.Location = new System.Drawing.Point(0, 0);
            this.description_SplitContainer.Name = "description_SplitContainer";
            this.description_SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.description_SplitContainer.Panel1.Controls.Add(this.thumbnail_PictureBox);
            this.description_SplitContainer.Panel2.Controls.Add(this.vaultPropertyPaletteHost);
            this.description_SplitContainer.Size = new System.Drawing.Size(159, 408);
            this.description_SplitContainer.SplitterDistance = 53;
            this.description_SplitContainer.TabIndex = 0;
            // 
            // thumbnail_PictureBox
            // 
            this.thumbnail_PictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("thumbnail_PictureBox.BackgroundImage")));
            this.thumbnail_PictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.thumbnail_PictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.thumbnail_PictureBox.ErrorImage = null;
            this.thumbnail_PictureBox.Location = new System.Drawing.Point(0, 0);
            this.thumbnail_PictureBox.Name = "thumbnail_PictureBox";
            this.thumbnail_PictureBox.Size = new System.Drawing.Size(157, 51);
            this.thumbnail_PictureBox.TabIndex = 0;
            this.thumbnail_PictureBox.TabStop = false;
            // 
            // FactoryDataVaultTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.main_SplitContainer);
            this.Controls.Add(this.level_ComboBox);
            this.Name = "FactoryDataVaultTab";
            this.Size = new System.Drawing.Size(809, 441);
            this.main_SplitContainer.Panel1.ResumeLayout(false);
            this.main_SplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.main_SplitContainer)).EndInit();
            this.main_SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.structure_TreeList)).EndInit();
            this.description_SplitContainer.Panel1.ResumeLayout(false);
            this.description_SplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.description_SplitContainer)).EndInit();
            this.description_SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.thumbnail_PictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
