// Stands in for the vault data-management framework (Autodesk.DataManagement.Client.Framework): the
// logged-in connection, its property manager, the folder entity, the folder picker, message boxes
// and the application folder, over the in-memory vault.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;
using Autodesk.DataManagement.Client.Framework.Vault.Forms.Results;
using Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings;
using Autodesk.DataManagement.Client.Framework.Vault.Services.Connection;
using VaultStandIn;

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections
{
    /// <summary>
    /// A Connection wraps one InMemoryVault, and its WebServiceManager and PropertyManager are
    /// built over that same vault, so property lookups, the services and the folder picker all read
    /// the same in-memory data. GetPropertyDefinitionBySystemName builds a new PropertyDefinition
    /// from the id and display name of the matching definition on each call. SelectVaultFolder
    /// reads the folders from Connection.Vault, keeps those the CanSelectFolderHandler accepts (or
    /// all when it is null), and offers them in a modal list sorted by full name. It returns null
    /// when the dialog is cancelled or closed with no row selected.
    /// </summary>
    public class Connection
    {
        public Connection(InMemoryVault vault)
        {
            Vault = vault;
            WebServiceManager = new WebServiceManager(vault);
            PropertyManager = new Autodesk.DataManagement.Client.Framework.Vault.Services.Connection.PropertyManager(vault);
        }
        public InMemoryVault Vault { get; private set; }
        public WebServiceManager WebServiceManager { get; private set; }
        public IPropertyManager PropertyManager { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Services.Connection
{
    public interface IPropertyManager
    {
        /// <summary>Null when the vault has no property of that system name.</summary>
        PropertyDefinition GetPropertyDefinitionBySystemName(string systemName);
    }

    internal class PropertyManager : IPropertyManager
    {
        private readonly InMemoryVault _vault;
        internal PropertyManager(InMemoryVault vault) { _vault = vault; }

        public PropertyDefinition GetPropertyDefinitionBySystemName(string systemName)
        {
            var def = _vault.FindPropertyDefinition(systemName);
            return def == null ? null : new PropertyDefinition(def.Id, def.DisplayName);
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties
{
    public class PropertyDefinition
    {
        public PropertyDefinition(long id, string displayName) { Id = id; DisplayName = displayName; }
        public long Id { get; private set; }
        public string DisplayName { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities
{
    public class Folder
    {
        public Folder(long id, string fullName) { Id = id; FullName = fullName; }
        public long Id { get; private set; }
        public string FullName { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings
{
    public class SelectVaultFolderSettings
    {
        public SelectVaultFolderSettings(Connection connection) { Connection = connection; }
        public Connection Connection { get; private set; }
        public bool ShowLinkedFolders { get; set; }
        public string Caption { get; set; }
        public FolderOptionsExtensibility OptionsExtensibility { get; } = new FolderOptionsExtensibility();

        public class FolderOptionsExtensibility
        {
            public Func<Currency.Entities.Folder, string, bool> CanSelectFolderHandler { get; set; }
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Forms.Results
{
    public class SelectVaultFolderResults
    {
        public SelectVaultFolderResults(Currency.Entities.Folder selectedFolder) { SelectedFolder = selectedFolder; }
        public Currency.Entities.Folder SelectedFolder { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Forms
{
    public static class Library
    {
        /// <summary>A modal list of the vault's folders the handler accepts; null when cancelled.</summary>
        public static SelectVaultFolderResults SelectVaultFolder(SelectVaultFolderSettings settings)
        {
            var canSelect = settings.OptionsExtensibility.CanSelectFolderHandler;
            var folders = settings.Connection.Vault.Folders
                .Select(f => new Currency.Entities.Folder(f.Id, f.FullName))
                .Where(f => canSelect == null || canSelect(f, f.FullName)).OrderBy(f => f.FullName).ToArray();
            using (var form = new Form { Text = settings.Caption, Width = 400, Height = 300 })
            {
                var list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "FullName" };
                list.Items.AddRange(folders);
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                if (form.ShowDialog() != DialogResult.OK || list.SelectedItem == null)
                    return null;
                return new SelectVaultFolderResults((Currency.Entities.Folder)list.SelectedItem);
            }
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Forms
{
    /// <summary>Messages go to the console of the host stand-in rather than to a modal box.</summary>
    public static class Library
    {
        public static void ShowError(Exception exception, string title)
        {
            Console.WriteLine("[" + title + "] error: " + exception.Message);
        }

        public static void ShowMessage(string message, string title)
        {
            Console.WriteLine("[" + title + "] " + message);
        }
    }

    public static class ApplicationConfiguration
    {
        public static ApplicationFolder ApplicationFolderPath { get; } =
            new ApplicationFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VaultExplorerHost"));
    }

    public class ApplicationFolder
    {
        public ApplicationFolder(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; private set; }
    }
}
