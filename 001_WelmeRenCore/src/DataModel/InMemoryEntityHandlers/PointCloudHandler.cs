/*
 * Manages point cloud entities of an in-memory layout by pointing the shared base operations at
 * the layout's PointCloudInstanceList.
 */
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
    public class PointCloudHandler : BaseClass<PointCloudEntity>
    {
        internal override IList<PointCloudEntity> GetTypedEntityListMethod(FactoryLayoutModel layout)
        {
            return layout.PointCloudInstanceList;
        }
    }
}
