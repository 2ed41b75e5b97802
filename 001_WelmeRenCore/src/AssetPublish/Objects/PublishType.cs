/*
 * Publish mode: Publish is 0 and Republish implicitly takes 1.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public enum PublishType
    {
        Publish = 0,         
        Republish
    }
}
