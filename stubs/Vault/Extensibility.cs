// Stands in for the vault explorer's extension SDK (Autodesk.Connectivity.Explorer.Extensibility and
// Autodesk.Connectivity.Extensibility.Framework): the contracts an explorer add-in implements and the
// command, tab and selection objects the explorer host hands it.
using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Autodesk.Connectivity.Extensibility.Framework
{
    /// <summary>
    /// An add-in marks its assembly with these two attributes and implements IExplorerExtension,
    /// which lists its command sites, entity handlers, detail tabs and hidden commands. Its
    /// startup, shutdown, log-on and log-off callbacks each receive an IApplication whose
    /// Connection reaches the vault. Commands are grouped on a CommandSite and run their Execute
    /// handlers through RaiseExecute. A tab names the SelectionTypeId it serves and gets
    /// SelectionChanged with a SelectionContext that pairs the selected object with a Control.
    /// SelectionTypeId compares by Id, so two instances built from the same string are equal under
    /// == and as dictionary keys.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ExtensionIdAttribute : Attribute
    {
        public ExtensionIdAttribute(string id) { Id = id; }
        public string Id { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version) { Version = version; }
        public string Version { get; private set; }
    }
}

namespace Autodesk.Connectivity.Explorer.Extensibility
{
    public interface IExplorerExtension
    {
        IEnumerable<CommandSite> CommandSites();
        IEnumerable<CustomEntityHandler> CustomEntityHandlers();
        IEnumerable<DetailPaneTab> DetailTabs();
        IEnumerable<string> HiddenCommands();
        void OnStartup(IApplication application);
        void OnShutdown(IApplication application);
        void OnLogOn(IApplication application);
        void OnLogOff(IApplication application);
    }

    public interface IApplication
    {
        Connection Connection { get; }
    }

    public class CustomEntityHandler
    {
    }

    public class CommandItemEventArgs : EventArgs
    {
    }

    public class CommandItem
    {
        public CommandItem(string id, string label) { Id = id; Label = label; }
        public string Id { get; private set; }
        public string Label { get; private set; }
        public string Hint { get; set; }
        public bool MultiSelectEnabled { get; set; }
        public event EventHandler<CommandItemEventArgs> Execute;

        /// <summary>What the host does when the user picks the command.</summary>
        public void RaiseExecute()
        {
            Execute?.Invoke(this, new CommandItemEventArgs());
        }
    }

    public class CommandSiteLocation
    {
        private CommandSiteLocation(string name) { Name = name; }
        public string Name { get; private set; }
        /// <summary>
        /// ToolsMenu is the only location this stub offers, while the SDK's CommandSiteLocation
        /// also has others, such as context menus.
        /// </summary>
        public static CommandSiteLocation ToolsMenu { get; } = new CommandSiteLocation("ToolsMenu");
        public override string ToString() { return Name; }
    }

    public class CommandSite
    {
        private readonly List<CommandItem> _commands = new List<CommandItem>();
        public CommandSite(string id, string label) { Id = id; Label = label; }
        public string Id { get; private set; }
        public string Label { get; private set; }
        public CommandSiteLocation Location { get; set; }
        public bool DeployAsPulldownMenu { get; set; }
        public IEnumerable<CommandItem> Commands { get { return _commands; } }
        public void AddCommand(CommandItem command) { _commands.Add(command); }
    }

    /// <summary>The type of entity a tab is shown for (a custom object definition's system name).</summary>
    public class SelectionTypeId
    {
        public SelectionTypeId(string id) { Id = id; }
        public string Id { get; private set; }
        public override bool Equals(object obj) { return obj is SelectionTypeId other && other.Id == Id; }
        public override int GetHashCode() { return Id == null ? 0 : Id.GetHashCode(); }
        public override string ToString() { return Id; }
        public static bool operator ==(SelectionTypeId a, SelectionTypeId b) { return Equals(a, b); }
        public static bool operator !=(SelectionTypeId a, SelectionTypeId b) { return !Equals(a, b); }
    }

    public interface ISelection
    {
        long Id { get; }
        SelectionTypeId TypeId { get; }
    }

    public class SelectionContext
    {
        public SelectionContext(ISelection selectedObject, System.Windows.Forms.Control userControl)
        {
            SelectedObject = selectedObject;
            UserControl = userControl;
        }
        public ISelection SelectedObject { get; private set; }
        public System.Windows.Forms.Control UserControl { get; private set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(SelectionContext context) { Context = context; }
        public SelectionContext Context { get; private set; }
    }

    public class DetailPaneTab
    {
        public DetailPaneTab(string id, string label, SelectionTypeId selectionType, Type controlType)
        {
            Id = id;
            Label = label;
            SelectionType = selectionType;
            ControlType = controlType;
        }
        public string Id { get; private set; }
        public string Label { get; private set; }
        public SelectionTypeId SelectionType { get; private set; }
        public Type ControlType { get; private set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>What the host does when the selection changes while the tab is shown.</summary>
        public void RaiseSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }
    }
}
