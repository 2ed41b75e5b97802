/*
 * Manages DWG underlay entities of an in-memory layout by pointing the shared base operations at
 * the layout's DWGUnderlayInstanceList.
 */
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Data.FactoryDataModel.Entities;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
    public class DWGUnderlayHandler : BaseClass < DWGUnderlayEntity >
    {
        internal override IList<DWGUnderlayEntity>GetTypedEntityListMethod(FactoryLayoutModel layout)
        {
            return layout.DWGUnderlayInstanceList;
        }
    }
}
