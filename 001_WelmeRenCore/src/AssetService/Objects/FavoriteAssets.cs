/*
 * Keeps the user's favorite assets as a folder tree held in one lazily loaded instance, read from
 * and written to FavoriteAssets.xml in the app data folder. FavoriteAssets serves as the root, and
 * FavoriteFolder extends it for each subfolder, so every level has its own asset list and
 * subfolder list. The static edit methods change the tree in memory and, in most cases, then save
 * the whole root instance to the file. Reading Families turns the stored ids into Family objects
 * from the loaded data sources and, when cloud content is connected, searches for the rest.
 * BuildCategory mirrors a folder and its subfolders as a Category tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using WelmeRen.Core.Main;
using WelmeRen.Core.Misc;
using WelmeRen.Core.AssetService.Adapters;

using WelmeRen.Utils;

namespace WelmeRen.Core.AssetService.Objects
{
  /// <summary>
  /// Only Id and DisplayName are stored, as XML attributes; XmlSerializer needs the public
  /// parameterless constructor.
  /// </summary>
  [XmlType("FavoriteAsset")]
  public class FavoriteAsset
  {
    public FavoriteAsset()
    {
    }

    internal FavoriteAsset(Guid id, string displayName)
    {
      Id = id;
      DisplayName = displayName;
    }

    [XmlAttribute]
    public Guid Id { get; set; }

    [XmlAttribute]
    public string DisplayName { get; set; }
  }

  /// <summary>
  /// A folder is a FavoriteAssets with a name, so it carries its own assets and nested folders and
  /// reuses the same search and Families logic.
  /// </summary>
  [XmlType("FavoriteFolder")]
  public class FavoriteFolder : FavoriteAssets
  {
    public FavoriteFolder()
    {
    }

    [XmlAttribute]
    public string DisplayName { get; set; }
  }

  public class FavoriteAssets
  {
    /// <summary>
    /// The file is not read until Instance is first accessed.
    /// </summary>
    private static Lazy<FavoriteAssets> s_favoriteAssets = new Lazy<FavoriteAssets>(CreateFavoriteAssets);

    internal static FavoriteAssets Instance
    {
      get
      {
        return s_favoriteAssets.Value;
      }
    }

    private static FavoriteAssets CreateFavoriteAssets()
    {
      // A missing file, or one whose root is not FavoriteAssets, gives null and an empty tree is
      // used; nothing is written until an edit saves.
      var assets = LoadFromXml(FavoriteAssetFilePath);
      if (assets == null)
      {
        assets = new FavoriteAssets();
      }

      return assets;
    }

    public static void ReloadFavoriteAssets()
    {
      // The wrapper is replaced rather than its value, so code still holding the old instance or
      // its folders keeps the old tree, while the next read of Instance loads the file again.
      s_favoriteAssets = new Lazy<FavoriteAssets>(CreateFavoriteAssets);
    }

    [XmlElement("FavoriteAsset")]
    public List<FavoriteAsset> Assets
    {
      get { return m_assets; }
      set { m_assets = value; }
    }
    private List<FavoriteAsset> m_assets = new List<FavoriteAsset>();

    [XmlElement("SubFolders")]
    public List<FavoriteFolder> SubFavoriteFolders
    {
      get { return m_folders; }
      set { m_folders = value; }
    }
    private List<FavoriteFolder> m_folders = new List<FavoriteFolder>();

    public static void AddAsset(Family family, FavoriteAssets parentFolder)
    {
      AddAsset(family.Id, family.DisplayName, parentFolder);
    }

    internal static void AddAsset(Guid id, string displayName, FavoriteAssets parentFolder)
    {
      // If this folder already holds the id, nothing changes and nothing is saved.
      var existing = parentFolder.Assets.FirstOrDefault(p => p.Id == id);
      if (existing == null)
      {
        // Remove from another folder if it already exists
        FavoriteAssets existingParent;
        // The search starts from the root instance, not from parentFolder, so the first other
        // folder found holding this id loses it and the asset is moved rather than duplicated.
        var toRemove = Instance.FindFavoriteAsset(id, out existingParent);
        if (toRemove != null && existingParent != null)
        {
          existingParent.Assets.Remove(toRemove);
        }

        // Add to current folder
        parentFolder.Assets.Add(new FavoriteAsset(id, displayName));
        SaveToXml(FavoriteAssetFilePath);
      }
    }

    public static FavoriteAssets RemoveAsset(Family family)
    {
      FavoriteAssets parentFolder;
      // When the asset is not found the file is still saved, and null is returned as the parent.
      var assetToRemove = Instance.FindFavoriteAsset(family, out parentFolder);
      if (assetToRemove != null)
      {
        parentFolder.Assets.Remove(assetToRemove);
      }

      SaveToXml(FavoriteAssetFilePath);

      return parentFolder;
    }

    public static void AddSubFavoriteFolder(FavoriteAssets parent, FavoriteFolder subFolder)
    {
      if (parent == null)
      {
        throw new ArgumentNullException("parent");
      }
      if (subFolder == null)
      {
        throw new ArgumentNullException("subFolder");
      }
      
      // Folders are appended with no check for an existing folder of the same name or the same
      // object.
      parent.SubFavoriteFolders.Add(subFolder);

      SaveToXml(FavoriteAssetFilePath);
    }

    public static void RenameFavoriteFolder(FavoriteFolder folder, string newName)
    {
      if(folder == null)
      {
        throw new ArgumentNullException("folder");
      }
      if(string.IsNullOrEmpty(newName))
      {
        // A null or empty name throws InvalidOperationException with the parameter name as its
        // message, not an argument exception.
        throw new InvalidOperationException("newName");
      }

      folder.DisplayName = newName;

      SaveToXml(FavoriteAssetFilePath);
    }

    public static void RemoveFolder(FavoriteAssets parent, FavoriteFolder folderToRemove)
    {
      if (folderToRemove == null)
      {
        throw new ArgumentNullException("folderToRemove");
      }

      // Only direct children of parent are matched, and nothing is saved when folderToRemove is
      // not one of them; parent is not checked for null.
      if (parent.SubFavoriteFolders.Contains(folderToRemove))
      {
        parent.SubFavoriteFolders.Remove(folderToRemove);
        
        SaveToXml(FavoriteAssetFilePath);
      }
    }

    public static Category BuildCategory(FavoriteFolder folder)
    {
      if (folder == null)
      {
        throw new ArgumentNullException("folder");
      }

      var category = new Category { Name = folder.DisplayName, DisplayName = folder.DisplayName };
      // Reading Families resolves this folder's ids, which can mean one cloud search per folder as
      // the recursion walks the tree.
      category.AddFamilies(folder.Families, false);

      foreach (var subfolder in folder.SubFavoriteFolders)
      {
        var child = BuildCategory(subfolder);
        category.AddCategory(child, false);
      }

      return category;
    }

    public static bool Contains(Family family)
    {
      return Contains(family.Id);
    }

    public static bool Contains(Guid id)
    {
      return Instance.ContainsAsset(id);
    }

    internal bool ContainsAsset(Guid id)
    {
      // Depth-first: this level's assets are checked first, then each subfolder in turn, stopping
      // at the first match.
      if (Assets.Any(p => p.Id == id))
      {
        return true;
      }

      return SubFavoriteFolders.Any(p => p.ContainsAsset(id));
    }

    internal FavoriteAsset FindFavoriteAsset(Family family, out FavoriteAssets parent)
    {
      return FindFavoriteAsset(family.Id, out parent);
    }

    private FavoriteAsset FindFavoriteAsset(Guid id, out FavoriteAssets parent)
    {
      // This level is searched before its subfolders; parent is set to the level whose list holds
      // the match, or to null when there is no match.
      var favoriteAsset = Assets.FirstOrDefault(p => p.Id == id);
      if (favoriteAsset != null)
      {
        parent = this;

        return favoriteAsset;
      }

      foreach (FavoriteFolder favoriteFolder in SubFavoriteFolders)
      {
        favoriteAsset = favoriteFolder.FindFavoriteAsset(id, out parent);
        if (favoriteAsset != null)
        {
          return favoriteAsset;
        }
      }

      parent = null;
      return null;
    }

    public static IEnumerable<FavoriteFolder> RootFolders
    {
      get { return Instance.SubFavoriteFolders; }
    }

    public static IEnumerable<Family> RootFamilies
    {
      get
      {
        return Instance.Families;
      }
    }

    [XmlIgnore]
    private IEnumerable<Family> KnownFamilies
    {
      get
      {
        // Adding through a FamilyCollection drops duplicates by Id, so two favorites with the same
        // id give one family.
        var favoriteFamilyCollection = new FamilyCollection();

        var ids = Assets.Select(favorite => favorite.Id).ToArray();
        // GetFamilies skips ids that no loaded family has, so favorites for assets outside
        // AllFamilies are left out here.
        var knownFamilies = FactoryCore.AssetDataService.AssetDataSources.AllFamilies.GetFamilies(ids);

        favoriteFamilyCollection.AddRange(knownFamilies);

        return favoriteFamilyCollection;
      }
    }

    [XmlIgnore]
    public IEnumerable<Family> Families
    {
      get
      {
        // Favorite Assets may refer to assets that only exist publically and are not part of the global enumerable AllFamilies.
        // When connected to the cloud content, those assets are requested separately.
        var favoriteFamilyCollection = new FamilyCollection();
        // KnownFamilies is filled when read, so reading it once here queries AllFamilies once even
        // though the result is enumerated twice below.
        var knownFamilies = KnownFamilies;
        favoriteFamilyCollection.AddRange(knownFamilies);

        // Without a cloud connection, favorites missing from AllFamilies are simply absent from
        // the result.
        if (CloudAssetDataAdapter.CurrentStatus.HasFlag(CloudContentStatus.CloudContentConnected))
        {
          // Used only for Contains lookups by id, to find the favorites that did not resolve
          // locally.
          var inMemoryFavoriteFamilyCollection = new FamilyCollection(knownFamilies);

          // We want to filter only the favorite assets that aren't cached.
          var favoritesUnavailableInMemory = Assets.Where(favorite => !inMemoryFavoriteFamilyCollection.Contains(favorite.Id))
            .Select(favorite => favorite.Id)
            .ToArray();

          // Only search when some favorites are not cached
          if (favoritesUnavailableInMemory.Count() > 0)
          {
            // Only the unresolved ids are searched, and the results go into the same collection,
            // so an id already present is not added again.
            var accessibleFavoriteAssets = FactoryCore.AssetDataService.SearchResult(favoritesUnavailableInMemory);
            favoriteFamilyCollection.AddRange(accessibleFavoriteAssets);
          }
        }

        return favoriteFamilyCollection;
      }
    }

    private static string FavoriteAssetFilePath
    {
        get { return Path.Combine(FactoryCoreSettings.FactorySuiteAppDataPathNoVersion, "FavoriteAssets.xml"); }
    }

    internal static FavoriteAssets LoadFromXml(string xmlFilePath)
    {
      if (!File.Exists(xmlFilePath))
      {
        return null;
      }

      var doc = new XmlDocument();
      doc.Load(xmlFilePath);
      // A root element other than FavoriteAssets gives null, which CreateFavoriteAssets turns into
      // an empty tree; a malformed file makes Load throw instead.
      if ("FavoriteAssets" != doc.DocumentElement.LocalName)
      {
        // Files in another format are not supported
        return null;
      }

      return SerializableUtil.Load<FavoriteAssets>(new XmlNodeReader(doc));
    }

    internal static void SaveToXml(string xmlFilePath)
    {
      // The folder is created first so the first save can succeed; the content written is always
      // the root Instance, whichever folder was edited.
      PathUtilities.EnsureDirectoryExists(FactoryCoreSettings.FactorySuiteAppDataPathNoVersion);
      SerializableUtil.Save(Instance, xmlFilePath);
    }
  }
}
