/*
 * Holds process-wide static settings that choose which representation formats and measure types
 * get downloaded, plus the name of a ready-marker file. By default each setting holds every value
 * of its enum, which counts as the full download model. The Find methods filter a caller's list
 * against these settings. Under the full model they return the input untouched; otherwise they
 * build a new filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;

namespace WelmeRen.Core.AssetService.Objects
{
	public static class CloudFamilyDownloadSettings
	{
		/// <summary>
		/// Starts with every RepresentationFormat value, so nothing is filtered until a caller
		/// assigns a narrower set.
		/// </summary>
		private static IEnumerable<RepresentationFormat> _representationsToDownload = Enum.GetValues( typeof( RepresentationFormat ) ).Cast<RepresentationFormat>();
		public static IEnumerable<RepresentationFormat> RepresentationsToDownload
		{
			get { return _representationsToDownload; }
			set { _representationsToDownload = value; }
		}

		private static IEnumerable<DownloadMeasureType> _measureTypesToDownload = Enum.GetValues( typeof( DownloadMeasureType ) ).Cast<DownloadMeasureType>();
		public static IEnumerable<DownloadMeasureType> MeasureTypesToDownload
		{
			get { return _measureTypesToDownload; }
			set { _measureTypesToDownload = value; }
		}

		/// <summary>
		/// SetFullDownloadModel resets this to the same default along with both lists.
		/// </summary>
		private static string _readyFileName = "_.ready";
		public static string ReadyFileName
		{
			get { return _readyFileName; }
			set { _readyFileName = value; }
		}

		public static void SetFullDownloadModel()
		{
			_representationsToDownload = Enum.GetValues( typeof( RepresentationFormat ) ).Cast<RepresentationFormat>();
			_measureTypesToDownload = Enum.GetValues( typeof( DownloadMeasureType ) ).Cast<DownloadMeasureType>();
			_readyFileName = "_.ready";
		}

		/// <summary>
		/// Returns true only when each setting contains every value of its enum. Extra or repeated
		/// entries do not matter, because the count test only rejects lists that are too short and
		/// Contains then checks each value. For example, a setting holding just Metric fails
		/// because Imperial is not present.
		/// </summary>
		public static bool IsFullDownloadModel()
		{
			IEnumerable<DownloadMeasureType> allMeasureTypes = Enum.GetValues( typeof( DownloadMeasureType ) ).Cast<DownloadMeasureType>();
			if( MeasureTypesToDownload.Count() < allMeasureTypes.Count() )
				return false;

			foreach( DownloadMeasureType dmt in allMeasureTypes )
			{
				if(!MeasureTypesToDownload.Contains(dmt))
					return false;
			}

			IEnumerable<RepresentationFormat> allRepresentationTypes = Enum.GetValues( typeof( RepresentationFormat ) ).Cast<RepresentationFormat>();
			if( RepresentationsToDownload.Count() < allRepresentationTypes.Count() )
				return false;

			foreach( RepresentationFormat rf in allRepresentationTypes )
			{
				if(!RepresentationsToDownload.Contains(rf))
					return false;
			}

			return true;
		}

		public static IEnumerable<FactoryServerMeasureType> FindMeasureTypesToDownload( IEnumerable<FactoryServerMeasureType> inputMeasureTypes )
		{
			// Under the full model the input comes back as is, including null or repeated values.
			// The filtered path below returns an empty list for null and drops repeats.
			if( IsFullDownloadModel() )
				return inputMeasureTypes;

			List<FactoryServerMeasureType> outputMeasureTypes = new List<FactoryServerMeasureType>();

			if( inputMeasureTypes == null || MeasureTypesToDownload == null )
				return outputMeasureTypes;

			foreach( FactoryServerMeasureType measureType in inputMeasureTypes )
			{
				// Skips values already added, so each measure type appears at most once in the
				// output.
				if( outputMeasureTypes.Contains( measureType ) )
					continue;

				switch( measureType )
				{
					case FactoryServerMeasureType.Metric:

						if( !MeasureTypesToDownload.Contains( DownloadMeasureType.Metric ) )
							continue;

						outputMeasureTypes.Add( measureType );

						break;

					case FactoryServerMeasureType.Imperial:
						if( !MeasureTypesToDownload.Contains( DownloadMeasureType.Imperial ) )
							continue;

						outputMeasureTypes.Add( measureType );

						break;

					// NotApplicable is kept whatever MeasureTypesToDownload holds, because it has
					// no matching DownloadMeasureType to test against.
					case FactoryServerMeasureType.NotApplicable:
						outputMeasureTypes.Add( measureType );

						break;

					// Any other value is dropped from the result.
					default:

						break;
				}

			}

			return outputMeasureTypes;
		}

		public static IEnumerable<RepresentationFormat> FindRepresentationFormatToDownload( IEnumerable<RepresentationFormat> inputRepresentationFormats )
		{
			if( IsFullDownloadModel() )
				return inputRepresentationFormats;

			List<RepresentationFormat> outputRepresentationFormats = new List<RepresentationFormat>();

			if( inputRepresentationFormats == null || RepresentationsToDownload == null )
				return outputRepresentationFormats;

			// Unlike the measure-type filter, this one does not drop repeats: a format that
			// appears twice in the input and is allowed appears twice in the output.
			foreach( RepresentationFormat repFormat in inputRepresentationFormats )
			{
				if( !RepresentationsToDownload.Contains( repFormat ) )
					continue;

				outputRepresentationFormats.Add( repFormat );
			}

			return outputRepresentationFormats;
		}
	}
}
