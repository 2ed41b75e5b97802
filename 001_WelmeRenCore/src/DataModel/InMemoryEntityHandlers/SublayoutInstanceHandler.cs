/*
 * Supplies the in-memory handler for FactorySublayoutInstanceModel by returning a layout's
 * SublayoutInstanceList as its typed entity list.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
	public class SublayoutInstanceHandler : BaseClass<FactorySublayoutInstanceModel>
	{
		internal override IList<FactorySublayoutInstanceModel> GetTypedEntityListMethod(FactoryLayoutModel layout)
		{
			return layout.SublayoutInstanceList;
		}
	}
}
