/*
 * Supplies the in-memory handler for FactoryAssetInstanceModel by returning a layout's
 * AssetInstanceList as its typed entity list.
 */
using WelmeRen.Core.Data.FactoryDataModel;
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel.Entities;
using WelmeRen.Core.Data;

namespace WelmeRen.Core.DataModel.InMemoryEntityHandlers
{
	public class AssetInstanceHandler : BaseClass<FactoryAssetInstanceModel>
	{
		internal override IList<FactoryAssetInstanceModel> GetTypedEntityListMethod(FactoryLayoutModel layout)
		{
			return layout.AssetInstanceList;
		}
	}
}
