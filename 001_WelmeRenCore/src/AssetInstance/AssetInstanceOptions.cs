using WelmeRen.Collections;
using WelmeRen.Core.Dwg;
using WelmeRen.Core.Data.FactoryDataModel;
using WelmeRen.FactoryApiCurrency.AssetLibrary;
using WelmeRen.Utils;
using System;
using System.Xml.Serialization;

namespace WelmeRen.Core.AssetInstance
{
	/// <summary>
	/// The AssetInstanceOptions class is used when the FactoryCore
	/// will generate asset instances from a Family/Variant.
	/// </summary>
	public class AssetInstanceOptions
	{
		#region Constructor
		/// <summary>
		/// Without this constructor the nested NWC options would be null and callers would
		/// dereference NWCOption without a check; the bools are already false by default.
		/// </summary>
		public AssetInstanceOptions()
		{
			HasVariants = false;
			NWCOption = new AssetInstanceNWCOption();
			GenerateNewInstance = false;
		}
		#endregion

		#region Common properties

		public Guid FamilyId { get; set; }

		public StorageRepresentationFormat InstanceType { get; set; }

		public bool HasVariants { get; set; }

		public string AssetInventorFilePath { get; set; }

		public string AssetDwgFilePath { get; set; }

		public string TargetFolder { get; set; }

		public SerializableDictionary<string, string> AssetKeyParameters { get; set; }

		public FactoryAssetInstancePropertyModel AssetProperties { get; set; }

		public string FamilyVersion { get; set; }

		public SerializableDictionary<string, string> Parameters { get; set; }

		public Publish2dDWGOptions Instance2DOptions { get; set; }

		public bool Instance2D { get; set; }

		public AssetInstanceNWCOption NWCOption { get; set; }

		public bool GenerateNewInstance { get; set; }

		/// <summary>
		/// Left out of the saved XML, so the value is lost on a SaveToXml/LoadFromXml round trip
		/// and must be set again after loading.
		/// </summary>
		[XmlIgnore]
		public string HashString { get; set; }

		public AssetNPLSModel NPLSModel { get; set; }

		#endregion

		#region Serialize Settings for Batch Item
		/// <summary>
		/// Writes the whole options object to the given path so a batch item can be replayed later
		/// through LoadFromXml.
		/// </summary>
		public void SaveToXml(string xmlFilePath)
		{
			SerializableUtil.Save(this, xmlFilePath, SerializableUtil.XmlSettings.UsePrivateFields);
		}

		public static AssetInstanceOptions LoadFromXml(string xmlFilePath)
		{
			return SerializableUtil.Load<AssetInstanceOptions>(xmlFilePath);
		}
		#endregion
	}

	/// <summary>
	/// AssetInstanceNWCOption class is used to specified
	/// generating NWC file for asset instance execution
	/// </summary>
	public class AssetInstanceNWCOption
	{
		public AssetInstanceNWCOption()
		{
			// By default an NWC file is made synchronously and an existing one is reused rather
			// than rebuilt.
			GenerateNWC = true;
			IsSynchronous = true;
			ForceRegenerate = false;
		}

		/// <summary>
		/// Whether create NWC file for this segment
		/// </summary>
		public bool GenerateNWC { get; set; }

		/// <summary>
		/// Whether the NWC file is generated synchronously
		/// </summary>
		public bool IsSynchronous { get; set; }

		/// <summary>
		/// To determine creating nwc file from scratch
		/// </summary>
		public bool ForceRegenerate { get; set; }
	}
}
