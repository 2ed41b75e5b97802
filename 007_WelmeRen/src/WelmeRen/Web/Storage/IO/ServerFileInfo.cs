/*
 * Holds a published file's URL, CRC, size and UTC modification time; the asset subclass adds
 * entity name, relation type and unit.
 */
using WelmeRen.Web.Storage.Utils;
using System;

namespace WelmeRen.Web.Storage.IO
{
	public class ServerFileInfo
	{
		//full Url in cloud to the published file without version number
		public string FileUrl { get; set; }

		public string CRC { get; set; }

		public long FileSize { get; set; }

		public DateTime ModificationTimeUtc { get; set; }

		public bool IsComplete
		{
			get
			{
				// All three checks must pass, so a file with zero bytes is never complete.
				return !string.IsNullOrEmpty(CRC) && FileSize > 0 && ModificationTimeUtc != DateTime.MinValue;
			}
		}
	}

	public class AssetServerFileInfo : ServerFileInfo
	{
		public string EntityName { get; set; }

		public string EntityRelType { get; set; }

		public string EntityUnit { get; set; }
	}
}
