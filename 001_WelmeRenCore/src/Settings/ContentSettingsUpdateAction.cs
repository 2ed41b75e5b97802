/*
 * Kinds of content settings change: Updated is 0 and Reloaded is 1.
 */
namespace WelmeRen.Core.Settings
{
    public enum ContentSettingsUpdateAction
    {
        Updated = 0,
        Reloaded = 1
    }
}
