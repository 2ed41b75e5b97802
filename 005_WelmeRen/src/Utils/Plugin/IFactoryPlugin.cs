namespace WelmeRen.Utils.Plugin
{
    /// <summary>
    /// IFactoryPlugin
    /// Interface for using ManagedPlugins in Factory.
    /// </summary>
    public interface IFactoryPlugin
    {
        /// <summary>
        /// Uniquely defines a plugin between different instances of a plugin.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Called when module is loaded.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Called when interface is initialized.
        /// </summary>
        void InitializeUI();

        /// <summary>
        /// Called when module is unloaded.
        /// </summary>
        void Terminate();
    }
}
