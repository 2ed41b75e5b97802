namespace WelmeRen.Utils.Plugin
{
	using System;

	/// <summary>
	/// Allow an assembly to export a Factory Plugin
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public sealed class FactoryPluginAttribute : Attribute
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="pluginType">The type that should be loaded.</param>
		public FactoryPluginAttribute(Type pluginType)
		{
			// The type is not checked here. The manager skips a type that does not implement
			// IFactoryPlugin.
			PluginType = pluginType;
		}

		/// <summary>
		/// Gets the IFactoryPlugin implementing type for this plugin.
		/// </summary>
		public Type PluginType { get; private set; }
	}
}
