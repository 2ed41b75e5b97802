using System;
using System.Collections.Generic;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.Core.Search.Interfaces;
using static WelmeRen.FactoryHost.Host;

namespace WelmeRen.Core.Search.Providers
{
    /// <summary>
    /// A hit of a text search in one asset instance.
    /// </summary>
    internal class SearchHit : ISearchHit
    {
        public string Name { get; set; }

        public string MatchingText { get; set; }

        public object InstanceKey { get; set; }
    }

    /// <summary>
    /// Finds the text (case-insensitive) in an instance's name, its property names and values and
    /// its key parameter names and values; each match is one hit keyed by the host's instance key.
    /// </summary>
    internal class InstancePropertySearchProvider : ISearchProvider
    {
        public string Name
        {
            get { return "Instance properties"; }
        }

        public IEnumerable<ISearchHit> DoSearch(string searchString, FactoryAssetInstanceModel assetInstanceModel)
        {
            var hits = new List<ISearchHit>();
            object key = null;
            Action<string, string> match = (name, text) =>
            {
                if (Contains(name, searchString) || Contains(text, searchString))
                {
                    if (key == null)
                        key = HostApplicationUtility.GetAssetInstanceKey(assetInstanceModel.NativeObject);
                    hits.Add(new SearchHit { Name = name, MatchingText = text, InstanceKey = key });
                }
            };

            match(assetInstanceModel.InstanceName, assetInstanceModel.InstanceName);
            if (assetInstanceModel.InstanceProperties != null)
            {
                foreach (PropertyGroup group in assetInstanceModel.InstanceProperties.InstancePropertyGroups)
                    foreach (Property property in group.Properties)
                        match(property.InvariantName, property.Value);
            }
            if (assetInstanceModel.KeyParameterList != null)
            {
                foreach (AssetKeyParameter parameter in assetInstanceModel.KeyParameterList)
                    match(parameter.Name, parameter.Value);
            }
            return hits;
        }

        private static bool Contains(string text, string searchString)
        {
            return text != null && text.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
