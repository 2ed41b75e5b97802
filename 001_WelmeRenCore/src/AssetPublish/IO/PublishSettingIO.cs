using System;
using System.IO;
using System.Windows;
using WelmeRen.Core.AssetPublish.Objects;
using WelmeRen.Utils;

namespace WelmeRen.Core.AssetPublish.IO
{
	/// <summary>
	/// Handles the reading and writing of asset preview information.
	/// </summary>
	public sealed class PublishSettingIO : IPublishIO
	{
		/// <summary>
		/// Read assets creation settings from stored file.
		/// </summary>
		/// <param name="context">The assets model context.</param>
		public override void Read(PublishContext context)
		{
			// Reads from next to the source component but writes to the output family directory,
			// so the read and write paths differ.
			using (FileStream fs = new FileStream(context.PublishInput.PublishSettingsFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				PublishSettings savedSettings = SerializableUtil.Load<PublishSettings>(fs);
				// Unknown representation or sketch names are replaced before they reach the
				// context settings.
				context.ValidatePublishSettings(savedSettings);

				savedSettings.CopyTo(context.PublishSettings);
			}
		}

		/// <summary>
		/// Write assets creation settings to the file system.
		/// </summary>
		/// <param name="context">The assets model context.</param>
		public override void Write(PublishContext context)
		{
			// Uses the cached output path, which is fixed the first time it is read.
			SerializableUtil.Save(context.PublishSettings, context.PublishOutput.PublishSettingsFilePath, SerializableUtil.XmlSettings.StructuredSerializationIndented);
		}

        public override string GetDwgFilePath(PublishContext context, bool isContextSettingChanged, string variantID = "")
        {
            // This implementation has no DWG and always returns an empty string.
            return string.Empty;
        }

        public override void ClearTempFiles(string AssetName)
        {
        }
    }
}
