
/*
 * Static holder for the IPublishUtilities implementation, null until assigned.
 */
namespace WelmeRen.Core.AssetPublish.Utilities
{
    public static class PublishUtilitiesWrapper
    {

        public static IPublishUtilities Implementation
        {
            get;
            set;
        }

    }
}
