// Stands in for the CAD host: the core has no add-in class of its own, the host's side starts it.
// This start does the host's part (Start), then loads the asset library folder named on the
// command line through the core's asset data service and prints the families it found.
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ConsumerHelpers.Identity;
using Inventor;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.DataModel;
using WelmeRen.Core.Main;
using WelmeRen.FactoryHost;

namespace CadHost
{
    public static class Program
    {
        /// <summary>
        /// The host's part of the start: creates the host application, hands it and the signed-in
        /// identity to the core, and fills every slot of the host service registry.
        /// </summary>
        public static Application Start(IUserIdentity identity)
        {
            var application = new Application();
            FactoryCore.InventorApplication = application;
            FactoryCore.UserIdentity = identity;
            ActiveVariants.CurrentAppType = ActiveVariants.APP_TYPE_INVENTOR;
            Host.FactoryDocumentHandler = new FactoryDocumentUtility();
            Host.StringValueConverter = new StringValueConverter(application);
            Host.InstanceGeneratorHandler = new InstanceGenerator();
            Host.FactoryAssetHandler = new AssetOperator();
            // A runtime without WPF (Mono) can't load the three interfaces that name WPF types, nor the entity types: their slots stay empty there.
            if (Type.GetType("System.Windows.UIElement, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null)
                AssignWpfSlots(application);
            return application;
        }

        /// <summary>
        /// The slots whose interfaces name WPF types (Matrix3D, UIElement, Window), and the host's entity
        /// handlers, whose entity types hold Media3D values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AssignWpfSlots(Application application)
        {
            Host.FactoryDataModelHandler = new FactoryModelUtility();
            Host.HostApplicationUtility = new HostApplicationUtility(application);
            Host.PAViewHandler = new PAViewHandler();
            EntityHandlerRegistry.CurrentHostHandlerRegistry = LayoutEntityHandler.CreateRegistry();
        }

        /// <summary>
        /// CadHost &lt;library folder&gt;: the user is the one logged on to the machine, not signed in
        /// to the servers (a host signs its user in with SignedInIdentity.Login).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: CadHost <library folder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[0]);
            if (!Directory.Exists(folder))
            {
                Console.Error.WriteLine("No such library folder: " + folder);
                return 1;
            }
            Start(new SignedInIdentity(Environment.UserName, Environment.UserName, null, null, null, null, TimeSpan.Zero));

            FactoryCore.AssetDataService.LoadAPIDataSources(new[] { new LibraryInfo(Path.GetFileName(folder), folder) });
            foreach (AssetDataSource source in FactoryCore.AssetDataService.AssetDataSources.ProjectDataSources)
            {
                foreach (Family family in source.RootCategory.AllContainingFamilies.OrderBy(f => f.DirectoryPath, StringComparer.OrdinalIgnoreCase))
                {
                    string category = Path.GetDirectoryName(family.DirectoryPath).Substring(folder.Length).Trim(Path.DirectorySeparatorChar);
                    Console.WriteLine("{0}\t{1}\t{2}", category, family.Name, family.Id);
                }
            }
            return 0;
        }
    }
}
