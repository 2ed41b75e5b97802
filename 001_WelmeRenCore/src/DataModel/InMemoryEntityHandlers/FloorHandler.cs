/*
 * Manages floor entities of an in-memory layout by pointing the shared base operations at the
 * layout's FactoryFloorList.
 */
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
    public class FloorHandler: BaseClass<FactoryFloor>
    {
        internal override IList<FactoryFloor> GetTypedEntityListMethod(FactoryLayoutModel layout)
        {
            return layout.FactoryFloorList;
        }
    }
}
