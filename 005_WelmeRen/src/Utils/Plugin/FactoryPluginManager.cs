namespace WelmeRen.Utils.Plugin
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;

	/// <summary>
	/// Handles all the code about loading and executing plugins.
	/// </summary>
	public class FactoryPluginManager
	{
		private readonly string[] m_possiblePlugins;

		private readonly List<IFactoryPlugin> m_loadedPlugins = new List<IFactoryPlugin>();

		/// <summary>
		/// Initializes a new instance of the <see cref="FactoryPluginManager"/> class.
		/// </summary>
		/// <param name="possiblePlugins">A collection of list of DLL files that may contain a Factory plugin.</param>
		public FactoryPluginManager(params string[] possiblePlugins)
		{
			m_possiblePlugins = possiblePlugins;
		}

		/// <summary>
		/// Gets the loaded plugins
		/// </summary>
		public IEnumerable<IFactoryPlugin> LoadedPlugins
		{
			get { return m_loadedPlugins; }
		}

		/// <summary>
		/// Attempts to load all known plugins from the directory of this assembly.
		/// The list of DLLs that may contain a plugin is registered in this class; each such DLL
		/// declares a FactoryPluginAttribute at assembly level, and thereby
		/// automatically loading the plugin is taken care of.
		/// </summary>
		public void LoadPlugIns()
		{
			var previousDirectory = Environment.CurrentDirectory;
			// Relative plugin paths passed to Assembly.LoadFrom resolve against this assembly's
			// folder, not the process working directory.
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			try
			{
				foreach (var plugin in m_possiblePlugins)
				{
					TryLoadPlugin(plugin);
				}
			}
			finally
			{
				// The working directory is restored even when a load throws.
				Environment.CurrentDirectory = previousDirectory;
			}
		}

		private void TryLoadPlugin(string plugin)
		{
			// Only FileNotFoundException is caught, so a missing DLL is skipped. Any other
			// failure, including one from Initialize, stops the remaining loads.
			try
			{
				var assembly = Assembly.LoadFrom(plugin);
				if (assembly != null)
				{
					var attributes = assembly.GetCustomAttributes(typeof(FactoryPluginAttribute), true);
					foreach (FactoryPluginAttribute attr in attributes)
					{
						// CreateInstance needs a public parameterless constructor.
						var plug = Activator.CreateInstance(attr.PluginType) as IFactoryPlugin;
						if (plug != null)
						{
							// Initialize runs before the add, so a plugin that throws is never
							// listed.
							plug.Initialize();
							m_loadedPlugins.Add(plug);
						}
					}
				}
			}
			catch (FileNotFoundException)
			{
			}
		}
	}
}
