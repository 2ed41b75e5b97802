/*
 * Delegate type for callbacks that receive a single boolean flag.
 */
namespace WelmeRen.Core.AssetPublish.Objects
{
    public delegate void EnablePublishCancelDelagate(bool flag);
}
