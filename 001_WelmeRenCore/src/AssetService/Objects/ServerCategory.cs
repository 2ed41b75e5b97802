/*
 * A Category subtype that takes only an adapter and adds a settable path string.
 */
using WelmeRen.Core.AssetService.Adapters;

namespace WelmeRen.Core.AssetService.Objects
{
    public class ServerCategory : Category
    {
        /// <summary>
        /// The base constructor's second argument is always null here.
        /// </summary>
        public ServerCategory(AssetDataAdapter adapter) : base(adapter, null)
        {

        }
        
        public string ServerCategoryPath { get; set; }
    }
}
