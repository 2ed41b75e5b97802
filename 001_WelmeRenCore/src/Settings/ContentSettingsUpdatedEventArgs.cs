using System;

namespace WelmeRen.Core.Settings
{
    /// <summary>
    /// What happened to the content settings, with the settings as they were before an update
    /// (null after a reload).
    /// </summary>
    public class ContentSettingsUpdatedEventArgs : EventArgs
    {
        public ContentSettingsUpdatedEventArgs(ContentSettingsUpdateAction action, ContentSettings oldSettings)
        {
            Action = action;
            OldSettings = oldSettings;
        }

        public ContentSettingsUpdateAction Action { get; private set; }

        public ContentSettings OldSettings { get; private set; }
    }
}
