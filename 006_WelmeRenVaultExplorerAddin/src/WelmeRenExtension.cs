using System;
using System.Collections.Generic;
using Autodesk.Connectivity.Explorer.Extensibility;
using WelmeRen.Utils;
using WelmeRen.VaultExplorer.Addin.ViewModel;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities;
using Autodesk.DataManagement.Client.Framework.Forms;
using WelmeRen.VaultExplorer.Addin.FactoryDataBrowser;
using WelmeRen.VaultExplorer.Addin.Properties;

namespace WelmeRen.VaultExplorer.Addin
{
    /// <summary>
    /// Explorer add-in entry point: registers the Tools menu command and two detail tabs, and keeps
    /// the global connection in step with log on and log off.
    /// </summary>
    public class WelmeRenExtension : IExplorerExtension
    {
        private const string FactoryAssetLibraryConfigCommandName = "FactoryAssetLibraryConfigCommand";
        private const string FactoryAssetLibraryConfigCommandSiteSiteName = "FactoryAssetLibraryConfigCommandToolBar";
        
        /// <summary>
        /// The tab whose settings are currently loaded; it is switched only through
        /// ShiftSettingsForCurrentTab so that the previous tab's settings are always saved first.
        /// </summary>
        private FactoryDataVaultTab _currentFactoryTab = null;

        // Internal Debug Use Only
        private const string InitFactoryVaultCommand = "InitFactoryVaultCommand";
        /// <summary>
        /// Built by CreateInitFactoryVaultCommand, which CommandSites adds in debug builds only.
        /// </summary>
        private const string InitFactoryVaultCommandSiteName = "InitFactoryVaultCommandSiteName";
	    private const string InitFactoryVaultCommandLabel    = "Initalize Factory Vault";
	    private const string InitFactoryVaultCommandHint     = "This is Northwind Internal Command, you can only view it in debug version, it is used to initalize factory vault environment.";

        #region IExplorerExtension Implementation

        /// <summary>
        /// The configuration command, and in debug builds the init command.
        /// </summary>
        public IEnumerable<CommandSite> CommandSites()
        {
            return new List<CommandSite>() 
            {
                this.CreateConfigCommand(),
#if DEBUG
                this.CreateInitFactoryVaultCommand(),
#endif
            };
        }
        
        public IEnumerable<CustomEntityHandler> CustomEntityHandlers()
        {
            return null;
        }
        
        /// <summary>
        /// Both tabs use the same control type, so a single SelectionChanged handler serves both;
        /// the selection type id is what decides which entities each tab appears for.
        /// </summary>
        public IEnumerable<DetailPaneTab> DetailTabs()
        {
            List<DetailPaneTab> tabs = new List<DetailPaneTab>();

            DetailPaneTab assetSection = new DetailPaneTab("Asset.WhereUsed.Tab", Resource.AssetContentTab_Name, VaultLibraryMgr.AssetSelectTypeId, typeof(FactoryDataVaultTab));
            assetSection.SelectionChanged += propertyTab_SelectionChanged;
            tabs.Add(assetSection);
            
            DetailPaneTab layoutSection = new DetailPaneTab("Layout.Uses.Tab", Resource.LayoutContentTab_Name, VaultLibraryMgr.LayoutSelectTypeId, typeof(FactoryDataVaultTab));
            layoutSection.SelectionChanged += propertyTab_SelectionChanged;
            tabs.Add(layoutSection);
            return tabs;
        }
        
        public IEnumerable<string> HiddenCommands()
        {
            return null;
        }
        
        public void OnLogOff(IApplication application)
        {
            //reset global connection.
            VaultConnectionMgr.VaultConnection = null;
            // Saves the settings of the active tab and clears it, so the first tab selected after
            // the next log on loads its settings again instead of being skipped as unchanged.
            this.ShiftSettingsForCurrentTab(null);
        }
        
        public void OnLogOn(IApplication application)
        {
            // Must be set before VaultLibraryMgr.OnLogIn, because every service accessor in
            // VaultConnectionMgr returns null until the connection is assigned.
            VaultConnectionMgr.VaultConnection = application.Connection;
            VaultLibraryMgr.OnLogIn();
        }
        
        public void OnShutdown(IApplication application)
        {
        }
        
        public void OnStartup(IApplication application)
        {
        }

        #endregion

        #region Command Sites

        #region Site: Configuration

        private CommandSite CreateConfigCommand()
        {
            CommandItem factoryAssetLibraryConfigCmdItem = new CommandItem(FactoryAssetLibraryConfigCommandName, Resource.ConfigFactoryLibraryRootCommandLabel)
			{
				Hint                 = Resource.ConfigFactoryLibraryRootCommandHint,
				MultiSelectEnabled   = false,
			};
			factoryAssetLibraryConfigCmdItem.Execute += factoryAssetLibraryConfigCmdItem_Execute;

			CommandSite sampleConfigSite = new CommandSite(FactoryAssetLibraryConfigCommandSiteSiteName, Resource.ConfigFactoryLibraryRootCommandLabel)
			{
				Location             = CommandSiteLocation.ToolsMenu,
				DeployAsPulldownMenu = false,
			};
			sampleConfigSite.AddCommand(factoryAssetLibraryConfigCmdItem);
            
            return sampleConfigSite;
        }

        /// <summary>
        /// Errors from building or showing the dialog are reported to the user rather than passed
        /// to the host client.
        /// </summary>
        private void factoryAssetLibraryConfigCmdItem_Execute(object sender, CommandItemEventArgs e)
        {
            try
            {
                FactoryLibrariesView factoryReferenceView = new FactoryLibrariesView(new FactoryLibrariesViewModel());
			    factoryReferenceView.ShowDialog();
            }
            catch (Exception ex)
            {
                Library.ShowError(ex, Resource.SetFactoryLibrary_Title);
			}
        }

        #endregion
        
        #endregion

        #region Event Handler

        private void propertyTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The handler can fire with no context or no selection; in that case nothing is
                // done, so the current tab settings stay as they are.
                if (e.Context == null || e.Context.SelectedObject == null)
                {
                    return;
                }

                // The control may not be a FactoryDataVaultTab; those controls are ignored.
                FactoryDataVaultTab factoryVaultTab = e.Context.UserControl as FactoryDataVaultTab;
                if (factoryVaultTab == null)
                {
                    return;
                }

                // First shift the settings for the tabs as needed.
                this.ShiftSettingsForCurrentTab(factoryVaultTab);
                
                // Then handle the selection.
                factoryVaultTab.SelectEntity(e.Context.SelectedObject);
            }
            catch (Exception ex)
            {
                Library.ShowError(ex, Resource.FactoryVaultApplicationName);
            }
        }

        #endregion

        #region Helper Method

        /// <summary>
        /// Does nothing when the same tab is passed again, so selecting within one tab never
        /// reloads its settings. Passing null saves the current tab and leaves none active.
        /// </summary>
        private void ShiftSettingsForCurrentTab(FactoryDataVaultTab factoryVaultTab)
        {
            if (factoryVaultTab == this._currentFactoryTab)
            {
                return;
            }

            // Save the settings for the currently selected tab.
            if (this._currentFactoryTab != null)
            {
                this._currentFactoryTab.SaveInfoTabSettings();
            }

            // Hold onto the new tab.
            this._currentFactoryTab = factoryVaultTab;

            // Load the settings for the new tab.
            if (this._currentFactoryTab != null)
            {
                this._currentFactoryTab.LoadInfoTabSettings();
            }
        }
        #endregion
        #region Internal Use Only

        private CommandSite CreateInitFactoryVaultCommand()
        {
            CommandItem InitFactoryVaultCommandItem = new CommandItem(InitFactoryVaultCommand, InitFactoryVaultCommandLabel)
            {
	           Hint                 = InitFactoryVaultCommandHint,
	           MultiSelectEnabled   = false,
	        };
	        InitFactoryVaultCommandItem.Execute += initFactoryVaultCmdItem_Execute;

	        CommandSite InitFactoryVaultCommandSite = new CommandSite(InitFactoryVaultCommandSiteName, InitFactoryVaultCommandLabel)
	        {
        		Location             = CommandSiteLocation.ToolsMenu,
        		DeployAsPulldownMenu = false,
        	};
        	InitFactoryVaultCommandSite.AddCommand(InitFactoryVaultCommandItem);
            
            return InitFactoryVaultCommandSite;
        }

        private void initFactoryVaultCmdItem_Execute(object sender, CommandItemEventArgs e)
        {
            // Exceptions are caught and shown inside InitailizeFactoryVault, so none come back to
            // this handler.
            FactoryVaultInitUtils.InitailizeFactoryVault();
        }

        #endregion
    }
}
