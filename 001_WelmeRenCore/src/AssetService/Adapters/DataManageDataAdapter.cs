/*
 * Abstract base for server adapters backed by a data-management system. It adds members that
 * report the system's names and its availability, connection and activation state, list local
 * library roots, clean up, and search assets by keyword, returning their Guids.
 */
using System;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.Main;
using System.Collections.Generic;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Utils;
using WelmeRen.Core.Properties;
using WelmeRen.Core.Wpf;
using System.Windows;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Misc;

namespace WelmeRen.Core.AssetService.Adapters
{
    public abstract class DataManageDataAdapter : ServerAssetDataAdapter
    {
        public abstract string SystemDisplayName { get; }
        public abstract string DestinationDisplayName { get; }
        public abstract string SystemName { get; }
        public abstract bool IsSystemAvailable { get; }
        public abstract bool IsSystemConnected { get; }
        public abstract bool IsSystemActivated { get; }
        public abstract IEnumerable<string> AssetLibRootLocalPaths();

        public abstract void CleanupSystem();

        public abstract Guid[] SearchAssets(string keyword);
       
    }
}
