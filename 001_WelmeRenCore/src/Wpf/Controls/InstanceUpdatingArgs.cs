/*
 * Carries the FactoryAssetInstanceModel before and after an update as settable event arguments, so
 * a handler can compare the old and new instance models.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using System;

namespace WelmeRen.Core.Wpf.Controls
{
    public sealed class InstanceUpdatingArgs : EventArgs
    {
        public FactoryAssetInstanceModel OldModel { get; set; }
        public FactoryAssetInstanceModel NewModel { get; set; }

        public InstanceUpdatingArgs(FactoryAssetInstanceModel oldModel, FactoryAssetInstanceModel newModel)
        {
            this.OldModel = oldModel;
            this.NewModel = newModel;
        }
    }
}
