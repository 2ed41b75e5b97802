/*
 * Holds the cloud-side data for a server family on top of what ServerFamily keeps: storage paths,
 * owner, availability, ratings, comments, representation formats and unit types. Each list sits in
 * a Lazy wrapper that creates an empty list on first read. The getters hand out that live list, so
 * callers fill it in place. The collection name is fetched from the server once per instance and
 * then cached. Download and delete go through the data adapter given at construction, treated as a
 * CloudAssetDataAdapter, and CloudFamilyRating and CloudFamilyComment copy their fields from
 * server rating and comment records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRen.Core.AssetService.Adapters;
using WelmeRen.Server.CoreData.Assets;
using WelmeRen.Server.Storage;

namespace WelmeRen.Core.AssetService.Objects
{
  public class CloudFamily : ServerFamily
  {
    private string _collectionName;
    /// <summary>
    /// Nothing in this class adds to this list, so its entries come from code that reaches it
    /// through UnitTypes.
    /// </summary>
    private Lazy<List<FactoryServerMeasureType>> m_unitTypes = new Lazy<List<FactoryServerMeasureType>>();
    private Lazy<List<RepresentationFormat>> m_representationFormats = new Lazy<List<RepresentationFormat>>();
    private Lazy<List<CloudFamilyRating>> m_CloudFamilyRatings = new Lazy<List<CloudFamilyRating>>();
    private Lazy<List<CloudFamilyComment>> m_CloudFamilyComments = new Lazy<List<CloudFamilyComment>>();

    public CloudFamily(AssetDataAdapter dataAdapter)
      : base(dataAdapter)
    {
      // Starts false, and nothing in this class sets it again.
      HasFullInfo = false;
    }

    public bool HasFullInfo { get; set; }

    internal List<FactoryServerMeasureType> UnitTypes
    {
      get
      {
        // A family can have multiple unit types that are the same
        // Filter out the duplicates before returning
        List<FactoryServerMeasureType> distinctUnits = m_unitTypes.Value.Distinct().ToList();
        // The list is rewritten in place rather than replaced, so the instance inside the Lazy
        // stays the same and any reference a caller holds sees the deduplicated contents; with
        // default equality, [A, A, B] becomes [A, B].
        m_unitTypes.Value.Clear();
        m_unitTypes.Value.AddRange(distinctUnits);
        return m_unitTypes.Value;
      }
    }

    public string CloudCategoryPath { get; set; }

    public string CloudFullPath { get; set; }

    public string CloudThumbnailFilePath { get; set; }

    public string CloudFamilyFilePath { get; set; }

    public string CloudFamilyCollection { get; set; }

    public Uri CloudFamilyWebManagerUri
    {
      get
      {
        // A new Uri is built on every read, using the asset manager host and this family's Id as
        // the assetId query value.
        return new Uri("http://" + WelmeRen.Web.Storage.CaaS.NitrogenService.AssetManagerHost + "/Assets/Details?assetId=" + Id);
      }
    }
    
    public string CloudFamilyUrl { get; set; }

    public List<RepresentationFormat> RepresentationFormats
    {
      get { return m_representationFormats.Value; }
    }
    
    public string OwnerId { get; internal set; }

    public string OwnerName { get; internal set; }

    public WelmeRen.Web.Storage.CaaS.CaasAvailabilityType Availability { get; internal set; }

    public long CloudFamilyNumberRating
    {
      get
      {
        // Derived from the loaded ratings list, so it is zero until ratings are added, and it
        // counts entries rather than distinct owners.
        return CloudFamilyRatings.Count;
      }
    }

    /// <summary>
    /// Set separately from CloudFamilyRatings, so it is not recomputed when that list changes.
    /// </summary>
    public double CloudFamilyRatingScore { get; internal set; }

    public List<CloudFamilyRating> CloudFamilyRatings
    {
      get
      {
        return m_CloudFamilyRatings.Value;
      }
    }

    public List<CloudFamilyComment> CloudFamilyComments
    {
      get
      {
        return m_CloudFamilyComments.Value;
      }
    }

    internal WelmeRen.Web.Storage.IO.AssetServerFileInfo ThumbnailInfo { get; set; }

    public string CollectionId { get; internal set; }

    public string CollectionName
    {
      get
      {
        // Null means not yet resolved, and every branch below stores a non-null string, so the
        // server is asked at most once per instance, even when it finds no collection.
        if (_collectionName == null)
        {
          // No need to call the web server with an empty collection ID
          // No need to set the name again after we have called the server
          if (string.IsNullOrEmpty(CollectionId))
          {
            _collectionName = string.Empty;
          }
          else
          {
            var collection = FactoryServerRequests.GetCollection(CollectionId);
            _collectionName = collection != null ? collection.Name : string.Empty;
          }
        }

        return _collectionName;
      }
    }

    /// <summary>
    /// The direct cast throws InvalidCastException if this family was built with another adapter
    /// type, while Delete returns false in that case.
    /// </summary>
    public void DownloadRepresentationFiles(RepresentationFormat format, string targetDirectory)
    {
      ((CloudAssetDataAdapter)DataAdapter).DownloadRepresentationFiles(this, format, targetDirectory);
    }

    public override bool Delete()
    {
      var adapter = DataAdapter as CloudAssetDataAdapter;
      
      return adapter != null ? adapter.DeleteFamily(this) : false;
    }

    public override bool HasTwoUnitTypes
    {
      get
      {
        // In the Ready and Updated states the base class answers; in any other state the answer is
        // more than one distinct entry in the locally collected unit types.
        if (LiveState == LiveState.Ready || LiveState == LiveState.Updated)
        {
          return base.HasTwoUnitTypes;
        }

        return UnitTypes.Count > 1;
      }
    }

    public void CopyDataFrom(CloudFamily right)
    {
      // Beyond the base data, only the category path, full path, thumbnail path, family file path
      // and thumbnail info are copied; ratings, comments, owner, collection, formats and
      // HasFullInfo keep this instance's values.
      base.CopyDataFrom(right);
      CloudCategoryPath = right.CloudCategoryPath;
      CloudFullPath = right.CloudFullPath;
      CloudThumbnailFilePath = right.CloudThumbnailFilePath;
      CloudFamilyFilePath = right.CloudFamilyFilePath;
      ThumbnailInfo = right.ThumbnailInfo;
    }

    public override string FamilyTypeDisplayName()
    {
      return WelmeRen.Core.Properties.Resource.IDS_CLOUDASSET_PROMPT_NAME;
    }

    public override string ServerCategoryPath
    {
      get { return CloudCategoryPath; }
    }

    public override WelmeRen.Core.AssetPublish.Objects.PublishTargetType ServerTargetType
    {
      get { return WelmeRen.Core.AssetPublish.Objects.PublishTargetType.CloudAssets; }
    }
  }

  public class CloudFamilyRating
  {
    public string AssetID { get; set; }

    public string OwnerID { get; set; }

    public string OwnerName { get; set; }

    public double Value { get; set; }

    internal CloudFamilyRating(WelmeRen.Server.CoreData.Assets.AssetRating rating)
    {
      AssetID = rating.AssetID;
      OwnerID = rating.OwnerID;
      OwnerName = rating.OwnerName;
      Value = rating.Value;
    }
  }

  public class CloudFamilyComment
  {
    public string OwnerID { get; set; }
    public string OwnerName { get; set; }
    public string Comment { get; set; }
    public DateTime CreatedUTC { get; set; }
    public DateTime UpdatedUTC { get; set; }

    internal CloudFamilyComment(WelmeRen.Server.CoreData.Assets.AssetComment comment)
    {
      OwnerID = comment.OwnerID;
      OwnerName = comment.OwnerName;
      Comment = comment.Comment;
      CreatedUTC = comment.CreatedUTC;
      UpdatedUTC = comment.UpdatedUTC;
    }
  }
}
