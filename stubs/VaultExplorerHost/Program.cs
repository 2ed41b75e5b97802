// Stands in for the vault explorer host: reads an add-in's .vcet.config, loads the extension class
// it names, starts it and logs it on with a stand-in application on the sample vault, prints its
// commands and detail tabs, runs commands by id and raises SelectionChanged for an entity id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Connectivity.Explorer.Extensibility;
using Autodesk.Connectivity.Extensibility.Framework;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using VaultStandIn;

namespace VaultExplorerHost
{
    /// <summary>
    /// Runs an explorer extension's lifecycle in a fixed order: OnStartup, then reading its command
    /// sites and detail tabs, OnLogOn, then the command-line options in the order given, then
    /// OnLogOff and OnShutdown. Arguments are the config path followed by option and value pairs,
    /// so any even count gets the usage text and exit code 2; any exception that escapes ends the
    /// run with code 1, and success gives 0. An explorer application here only holds the connection
    /// to the sample in-memory vault, and a selection is only an entity id and its type. For a
    /// select, each matching tab's control is built by reflection, then SelectionChanged is raised
    /// with that control, and every TreeView inside it is printed with two spaces of indent per
    /// level.
    /// </summary>
    public class ExplorerApplication : IApplication
    {
        public ExplorerApplication(Connection connection) { Connection = connection; }
        public Connection Connection { get; private set; }
    }

    public class Selection : ISelection
    {
        public Selection(long id, SelectionTypeId typeId) { Id = id; TypeId = typeId; }
        public long Id { get; private set; }
        public SelectionTypeId TypeId { get; private set; }
    }

    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 2 == 0)
            {
                Console.WriteLine("usage: VaultExplorerHost <add-in .vcet.config> [--run <command id>]... [--select <entity id>]...");
                return 2;
            }
            try
            {
                IExplorerExtension extension = LoadExtension(args[0]);
                InMemoryVault vault = SampleVault.Create();
                foreach (var entity in vault.CustomEntities)
                    Console.WriteLine("vault entity {0}: {1}", entity.Id, entity.Name);
                var application = new ExplorerApplication(new Connection(vault));

                extension.OnStartup(application);
                var sites = extension.CommandSites()?.ToList() ?? new List<CommandSite>();
                foreach (var site in sites)
                    foreach (var command in site.Commands)
                        Console.WriteLine("command {0} \"{1}\" in {2} ({3})", command.Id, command.Label, site.Id, site.Location);
                var tabs = new List<DetailPaneTab>();
                try
                {
                    tabs.AddRange(extension.DetailTabs() ?? tabs);
                }
                catch (Exception ex)
                {
                    // Tab types that can't be loaded (e.g. they hold WPF parts, which Mono lacks) leave the pane empty.
                    Console.WriteLine("detail tabs not loaded: " + ex.Message);
                }
                foreach (var tab in tabs)
                    Console.WriteLine("tab {0} \"{1}\" for {2}: {3}", tab.Id, tab.Label, tab.SelectionType, tab.ControlType.FullName);

                extension.OnLogOn(application);
                for (int i = 1; i < args.Length; i += 2)
                {
                    if (args[i] == "--run")
                        Run(sites, args[i + 1]);
                    else if (args[i] == "--select")
                        Select(vault, tabs, long.Parse(args[i + 1]));
                    else
                        throw new ArgumentException("unknown option " + args[i]);
                }
                extension.OnLogOff(application);
                extension.OnShutdown(application);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex);
                return 1;
            }
        }

        /// <summary>Finds the extension named in the .vcet.config, in an assembly beside it that carries an ExtensionId.</summary>
        public static IExplorerExtension LoadExtension(string configPath)
        {
            var extension = XDocument.Load(configPath).Descendants("connectivity.ExtensionSettings3").Elements("extension")
                .FirstOrDefault(e => Type.GetType((string)e.Attribute("interface")) == typeof(IExplorerExtension));
            if (extension == null)
                throw new InvalidOperationException("no explorer extension in " + configPath);
            string[] typeName = ((string)extension.Attribute("type")).Split(',').Select(p => p.Trim()).ToArray();
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configPath)), typeName[1] + ".dll"));
            var id = assembly.GetCustomAttribute<ExtensionIdAttribute>();
            if (id == null)
                throw new InvalidOperationException(typeName[1] + " has no ExtensionId");
            Console.WriteLine("extension {0} (id {1}, API {2})", typeName[0], id.Id, assembly.GetCustomAttribute<ApiVersionAttribute>()?.Version);
            return (IExplorerExtension)Activator.CreateInstance(assembly.GetType(typeName[0], true));
        }

        private static void Run(IEnumerable<CommandSite> sites, string commandId)
        {
            var command = sites.SelectMany(s => s.Commands).FirstOrDefault(c => c.Id == commandId);
            if (command == null)
                throw new ArgumentException("no command " + commandId);
            Console.WriteLine("running " + commandId);
            try
            {
                command.RaiseExecute();
            }
            catch (Exception ex)
            {
                // A command whose handler can't be loaded (e.g. it opens a WPF window, which Mono lacks) is reported and the run goes on.
                Console.WriteLine("command {0} not run: {1}", commandId, ex.Message);
            }
        }

        /// <summary>Shows the entity on every tab made for its custom object definition, and prints the trees the tab shows.</summary>
        private static void Select(InMemoryVault vault, IEnumerable<DetailPaneTab> tabs, long entityId)
        {
            var entity = vault.CustomEntities.FirstOrDefault(e => e.Id == entityId);
            if (entity == null)
                throw new ArgumentException("no custom object " + entityId);
            var typeId = new SelectionTypeId(vault.CustomEntityDefinitions.First(d => d.Id == entity.CustEntDefId).Name);
            if (!tabs.Any(t => t.SelectionType == typeId))
                Console.WriteLine("selecting {0}: no detail tab for its type", entity.Name);
            foreach (var tab in tabs.Where(t => t.SelectionType == typeId))
            {
                Console.WriteLine("selecting {0} on {1}", entity.Name, tab.Id);
                Control control;
                try
                {
                    control = (Control)Activator.CreateInstance(tab.ControlType);
                }
                catch (Exception ex)
                {
                    // A tab whose control can't be built (e.g. it needs WPF, which Mono lacks) stays empty.
                    Console.WriteLine("tab {0} not shown: {1}", tab.Id, (ex.InnerException ?? ex).Message);
                    continue;
                }
                tab.RaiseSelectionChanged(new SelectionChangedEventArgs(new SelectionContext(new Selection(entityId, typeId), control)));
                PrintTrees(control);
            }
        }

        private static void PrintTrees(Control control)
        {
            if (control is TreeView view)
                PrintNodes(view.Nodes, "  ");
            foreach (Control child in control.Controls)
                PrintTrees(child);
        }

        private static void PrintNodes(TreeNodeCollection nodes, string indent)
        {
            foreach (TreeNode node in nodes)
            {
                Console.WriteLine(indent + node.Text);
                PrintNodes(node.Nodes, indent + "  ");
            }
        }
    }
}
