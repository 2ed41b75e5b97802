using System;
using System.Windows;
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// This interface defines APIs to execute operations.
    /// </summary>
    public interface IPAViewHandler
    {
        /// <summary>
        /// Set entitlementHelper instantiate delegete.
        /// </summary>
        void SetEntitlementHelperInstantiateFunction();

        /// <summary>
        /// Get current palettes browser control.
        /// </summary>
        System.Windows.UIElement GetPAViewControl();

        /// <summary>
        /// Get current palettes browser UI handler.
        /// </summary>
        IPAViewUIHandler GetPAViewUIHandler();

        /// <summary>
        /// Set the function to show palettes browser help
        /// </summary>
        Action<object> ShowHelpFunc { get; set; }
    }

    /// <summary>
    /// This interface defines APIs to expose UI related stuff.
    /// </summary>
    public interface IPAViewUIHandler
    {
        /// <summary>
        /// Get the commands that should stop displaying
        /// After invoking these commands, the window should disapper.
        /// </summary>
        IList<string> HidedCommands { get; }

        /// <summary>
        /// Get the docking window UI elements keyed by name.
        /// </summary>
        Dictionary<string, UIElement> DockingWindowUIs { get; }

    }
}
