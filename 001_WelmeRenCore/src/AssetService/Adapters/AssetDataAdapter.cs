/*
 * Defines the base contract every asset data adapter implements for building, editing and
 * publishing a category and family hierarchy, and the publish settings those calls receive. The
 * shared code walks a local directory tree. _BuildHierarchyFromLocal fills the given category from
 * a directory. It then handles each subdirectory in parallel: an invalid path is recorded, a
 * family directory is loaded through BuildFamilyFromLocal, and any other directory is recursed
 * into as a new subcategory. Subclasses can override BuildFamilyFromLocal to change how a family
 * folder becomes a Family, and the pre-check hooks by default pass and show nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using WelmeRen.Core.AssetService.Objects;
using WelmeRen.Core.AssetService.Utility;
using WelmeRen.Core.Main;
using WelmeRen.Server.CoreData.Assets;
using System.Windows.Threading;
using WelmeRen.Web.Storage.IO;
using WelmeRen.Web.Storage.CaaS;
using WelmeRen.Core.Misc;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Resources;
using WelmeRen.Utils;
using WelmeRen.Core.Settings;
using System.Globalization;

namespace WelmeRen.Core.AssetService.Adapters
{
    /// <summary>
    /// Immutable name and value pair with an optional expression string, used as the element type
    /// of the indexed and non-indexed property lists in PublishOptions.
    /// </summary>
    public struct FamilyProperty
    {
        private readonly string name;
        private readonly object value;
        private readonly string expressionResult;

        public FamilyProperty(string name, object value, string expressionResult = null)
        {
            this.name = name;
            this.value = value;
            this.expressionResult = expressionResult;
        }

        public string Name
        {
            get { return this.name; }
        }

        public object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Returns the stored expression string typed as object; it is null when the constructor
        /// was not given one.
        /// </summary>
        public object ExpressionResult
        {
            get { return this.expressionResult; }
        }
    }

    /// <summary>
    /// Settings passed to PublishFamily and RepublishFamily. The constructor sets only Language to
    /// "DEFAULT" and IsPublish2D to true. Every other member keeps its type default, so the
    /// property collections start null and UpdateExisting starts false.
    /// </summary>
    public class PublishOptions
    {
        public PublishOptions()
        {
            this.Language = "DEFAULT";
            this.IsPublish2D = true;
        }

        public CaasAvailabilityType Availability { get; set; }
        public string Language { get; set; }
        public string Category { get; set; }
        public IEnumerable<string> ProductVersions { get; set; }
        public IEnumerable<FamilyProperty> IndexedProperties { get; set; }
        public IEnumerable<FamilyProperty> NonIndexedProperties { get; set; }
        public bool UpdateExisting { get; set; }
        public string ConnectorClassPath { get; set; }
        public bool IsPublish2D { get; set; }
    }

    public abstract class AssetDataAdapter
	{
        public AssetDataSource AssetDataSource { get; set; }

        /// <summary>
        /// Default pre-check accepts every publish request; subclasses override it to reject a
        /// target category, family name or connector class path.
        /// </summary>
        public virtual PublishAssetCheckResult PreCheckPublishAsset(string targetCategory, string familyName, string connectorClassPath)
        {
            return PublishAssetCheckResult.Pass;
        }

        /// <summary>
        /// No-op by default, so adapters that never fail the pre-check need not show anything.
        /// </summary>
        public virtual void ShowPreCheckResult(PublishAssetCheckResult result)
        {
        }

        public abstract string RootPath { get; }
        public abstract Category BuildHierarchy(AssetDataSource dataSource = null);
        public abstract void UpdateHierarchy(Category rootCategory, string targetCategoryPath, Family newFamily);
        public abstract string GetFamilyLocalPath(Family family);

        public abstract Category CreateCategory(string categoryName, Category parentCategory);
        public abstract bool DeleteCategory(Category category);
        public abstract bool RenameCategory(Category category, string newName);

        public abstract Family PublishFamily(string familyName, string localDirectory, string parentCategoryPath, PublishOptions options, PublishProcessArg arg);
        public abstract bool RepublishFamily(Family family, string localDirectory, PublishOptions options, PublishProcessArg arg);

        public abstract bool DeleteFamily(Family family);

        #region build hierarchy from local content implementation

        /// <summary>
        /// Recursively fills category from localDirectoryPath. If the directory is missing, or
        /// listing its subdirectories throws an access, security or invalid-operation error, it
        /// returns and leaves category untouched. Subdirectories go through Parallel.ForEach, so
        /// AddFamily, AddCategory and InvalidAssetPaths.Add are called from several threads, and
        /// the order in which children are added is not fixed.
        /// </summary>
        public virtual void _BuildHierarchyFromLocal(string localDirectoryPath, Category category)
        {
            if (!Directory.Exists(localDirectoryPath))
                return;

            var localDirectoryInfo = new DirectoryInfo(localDirectoryPath);
            DirectoryInfo[] subLocalDirectories;

            try
            {
                subLocalDirectories = localDirectoryInfo.GetDirectories();
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            catch (System.Security.SecurityException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                return;
            }

            // FilePath and DirectoryPath both hold the full directory path. Name and DisplayName
            // start as the bare folder name before localization is applied.
            category.FilePath = localDirectoryInfo.FullName;
            category.DirectoryPath = category.FilePath;
            category.Name = localDirectoryInfo.Name;
            category.DisplayName = localDirectoryInfo.Name;

            // Called once the default names are set, before any children are added.
            AssetLocalization.ApplyLocalizedValues(category);

            Parallel.ForEach(subLocalDirectories, (subdirectory) =>
                {
                    //Skip if it could be resource directory
                    if (AssetConfiguration.IsReservedDirectoryName(subdirectory.Name))
                    {
                        return;
                    }

                    // An invalid subdirectory is recorded on the data source reached through
                    // category.DataAdapter instead of being loaded. Its path is built from the
                    // DirectoryPath set above.
                    if (!PathUtilities.IsDirectoryPathValid(subdirectory))
                    {
                        category.DataAdapter.AssetDataSource.InvalidAssetPaths.Add(Path.Combine(category.DirectoryPath, subdirectory.Name));
                    }
                    else if (FamilySerializer.IsFamilyDirectory(subdirectory.FullName))
                    {
                        // A family directory is detected by FamilySerializer, and its Family.xml
                        // path must also validate. If it does not, that file path is recorded as
                        // invalid, not the directory path.
                        var filepath = Path.Combine(subdirectory.FullName, "Family.xml");
                        if (PathUtilities.IsPathValid(filepath))
                        {
                            var family = this.BuildFamilyFromLocal(subdirectory.FullName);
                            // A family that fails to load (null) or has an invalid path is dropped
                            // without a record. An accepted family inherits the parent category's
                            // DataSource.
                            if (family != null && family.IsPathValid())
                            {
                                family.DataSource = category.DataSource;
                                category.AddFamily(family, false);
                            }
                        }
                        else
                        {
                            category.DataAdapter.AssetDataSource.InvalidAssetPaths.Add(filepath);
                        }
                    }
                    else
                    {
                        // Any other directory becomes a subcategory built by recursion. An
                        // ArgumentException from the recursion is swallowed, and the partly filled
                        // subcategory is still added to its parent.
                        var subCategory = new Category(this, null);
                        subCategory.DataSource = category.DataSource;
                        try
                        {
                            this._BuildHierarchyFromLocal(subdirectory.FullName, subCategory);
                        }
                        catch (ArgumentException)
                        {
                        }

                        if (subCategory != null)
                        {
                            category.AddCategory(subCategory, false);
                        }
                    }
                });
        }

        /// <summary>
        /// Loads a Family from a folder and binds it to this adapter. When its version is unknown,
        /// the last-modified UTC time formatted with the invariant culture becomes the version, so
        /// the text does not change with the user's locale. Malformed XML is traced and yields
        /// null, which _BuildHierarchyFromLocal treats as a skip; other exceptions propagate.
        /// </summary>
        protected virtual Family BuildFamilyFromLocal(string localDirectory)
        {
            try
            {
                var family = FamilySerializer.CreateFromDirectory(localDirectory);
                if (family != null)
                {
                    family.DataAdapter = this;
                    if (!family.IsVersionKnown)
                    {
                        family.Version = family.TimeLastModifiedUtc.ToString(CultureInfo.InvariantCulture);
                    }
                }
                return family;
            }
            catch (XmlException ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            return null;
        }
        #endregion
    }
}
