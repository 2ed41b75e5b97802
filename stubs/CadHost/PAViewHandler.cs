// Stands in for the CAD host's side of the core: the palettes browser view. The stand-in host has
// no palettes browser window, so it hands out no control and a UI handler with no docked windows.
using System;
using System.Collections.Generic;
using System.Windows;
using WelmeRen.Core.Data.Interfaces;

namespace CadHost
{
    public class PAViewHandler : IPAViewHandler, IPAViewUIHandler
    {
        public Action<object> ShowHelpFunc { get; set; }

        public IList<string> HidedCommands { get; } = new List<string>();

        public Dictionary<string, UIElement> DockingWindowUIs { get; } = new Dictionary<string, UIElement>();

        /// <summary>The stand-in host checks no entitlements, so there is no helper to instantiate.</summary>
        public void SetEntitlementHelperInstantiateFunction()
        {
        }

        public UIElement GetPAViewControl()
        {
            return null;
        }

        public IPAViewUIHandler GetPAViewUIHandler()
        {
            return this;
        }
    }
}
