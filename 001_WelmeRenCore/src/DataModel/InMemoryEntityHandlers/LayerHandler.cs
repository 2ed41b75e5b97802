/*
 * Manages layers of an in-memory layout by pointing the shared base operations at the layout's
 * FactoryLayerList.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using System.Collections.Generic;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
    public class LayerHandler : BaseClass<FactoryLayerModel>
    {
        internal override IList<FactoryLayerModel> GetTypedEntityListMethod(FactoryLayoutModel layout)
        {
            return layout.FactoryLayerList;
        }
    }
}
