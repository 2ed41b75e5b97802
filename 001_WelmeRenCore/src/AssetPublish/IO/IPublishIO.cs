using WelmeRen.Core.AssetPublish.Objects;


namespace WelmeRen.Core.AssetPublish.IO
{
    /// <summary>
    /// Despite the interface-style name this is an abstract class, so implementers must derive from
    /// it.
    /// </summary>
    public abstract class IPublishIO
    {
        /// <summary>
        /// Read assets creation settings from stored file.
        /// </summary>
        /// <param name="context">The assets model context.</param>
        public abstract void Read(PublishContext context);

        /// <summary>
        /// Write assets creation settings to the file system.
        /// </summary>
        /// <param name="context">The assets model context.</param>
        public abstract void Write(PublishContext context);

        /// <summary>
        /// Gets the dwg file path used in published asset for the corresponding variant, exception is thrown when bad variant oid is passed in
        /// </summary>
        /// <param name="context">The assets model context.</param>
        /// <param name="isContextSettingChanged">Designer still might want to regenerate the settings even if settings is changed, in such case, temporary dwg need to be used</param>
        /// <param name="variantName">The variant name for the current asset variant</param>
        /// <returns>Returns the dwg relative file path</returns>
        public abstract string GetDwgFilePath(PublishContext context, bool isContextSettingChanged, string variantName = "");

        /// <summary>
        /// temp files are generated when publish, after publish, should call this function to clear them
        /// </summary>
        /// <param name="AssetName">The assets model name waiting to be published.</param>
        public abstract void ClearTempFiles(string AssetName);
    }
}
