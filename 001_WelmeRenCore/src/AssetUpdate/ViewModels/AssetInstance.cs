/*
 * Pairs an asset instance model with the chain of objects that contains it and an update status,
 * which starts as out of date. FullPath extends that chain with the instance's own native object.
 * An absent or empty chain marks the instance as sitting in the top layout.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using System.Collections.Generic;

namespace WelmeRen.Core.AssetUpdate.ViewModels
{
    public class AssetInstance
    {
        internal enum StatusEnum
        {
            eOutOfDate,
            eUpdateSuccessful,
            eUpdateFailed,
            eXrefNotEditable,
        };

        internal StatusEnum Status { get; set; }
        public FactoryAssetInstanceModel InstanceModel { get; set; }
        internal List<object> ContextPath { get; set; }

        internal List<object> FullPath
        {
            get
            {
                // Copying the context list means appending to the result leaves ContextPath
                // untouched, and a null context yields a fresh empty list. For example, context
                // [A, B] with native object N gives [A, B, N].
                List<object> path = (this.ContextPath == null) ? new List<object>() : new List<object>(this.ContextPath);

                if (this.InstanceModel.NativeObject != null)
                {
                    path.Add(this.InstanceModel.NativeObject);
                }

                return path;
            }
        }

        public bool IsInTopLayout
        {
            get
            {
                return ((this.ContextPath == null) || (this.ContextPath.Count == 0));
            }
        }

        public bool IsOutOfDate
        {
            get
            {
                return (this.Status == StatusEnum.eOutOfDate);
            }
        }

        public bool IsUpdateSuccessful
        {
            get
            {
                return (this.Status == StatusEnum.eUpdateSuccessful);
            }
        }

        internal AssetInstance(FactoryAssetInstanceModel instanceModel, List<object> contextPath)
        {
            this.Status = StatusEnum.eOutOfDate;
            this.InstanceModel = instanceModel;
            this.ContextPath = contextPath;
        }
    }
}
