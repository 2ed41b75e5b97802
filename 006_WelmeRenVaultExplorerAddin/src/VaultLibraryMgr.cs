/*
 * Looks up the IDs of Vault property and custom object definitions, each identified by a fixed
 * system name, and caches them in static fields that start at -1. The library-root folder property
 * is then used both to mark a folder as a factory library root and to search for every folder so
 * marked. OnLogIn resets all cached IDs to -1, so it must run whenever the connection changes;
 * otherwise IDs from the previous vault are reused. Property definition lookups throw when the
 * definition is missing, while custom object lookups return -1 and try again on the next read.
 * Services come from the static VaultConnectionMgr members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Connectivity.Explorer.Extensibility;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;
using Autodesk.DataManagement.Client.Framework.Vault.Forms;
using Autodesk.DataManagement.Client.Framework.Vault.Forms.Results;
using Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings;

using WelmeRen.VaultExplorer.Addin;
using WelmeRen.VaultExplorer.Addin.Properties;

namespace WelmeRen.VaultExplorer.Addin
{
    internal class VaultLibraryMgr
    {
        #region   // Vault Custom Property
        /// <summary>
        /// Cached property definition IDs, where -1 means not looked up yet. Each one is filled by
        /// its getter below and cleared by OnLogIn.
        /// </summary>
        private static long _PropertyDefId_Thumbnail = -1;
        private static long _PropertyDefId_LibRoot = -1;
        private static long _PropertyDefId_FactoryInstanceId = -1;
        private static long _PropertyDefId_FactoryAssetTag = -1;
        private static long _PropertyDefId_FactoryKeyParameters = -1;
        private static long _PropertyDefId_FactoryInstanceData = -1;
        private static long _PropertyDefId_FactoryAssetData = -1;

        /// <summary>
        /// Cached custom object definition IDs. A failed lookup leaves them at -1, so the next read
        /// searches again.
        /// </summary>
        private static long _CustomObjectDefId_AssetObject = -1;
        private static long _CustomObjectDefId_LayoutObject = -1;

        /// <summary>
        /// These are built from the same strings that AssetObjectDefId and LayoutObjectDefId use to
        /// find their custom object definitions by name.
        /// </summary>
        internal static SelectionTypeId AssetSelectTypeId = new SelectionTypeId("ef995987-3b6e-4765-b830-c1f27272222c");
        internal static SelectionTypeId LayoutSelectTypeId = new SelectionTypeId("d7077a53-535c-497c-b97c-56b407d826cf");

        #endregion

        /// <summary>
        /// The IDs belong to one vault, so after a login they must be looked up again from the new
        /// connection rather than reused.
        /// </summary>
        internal static void OnLogIn()
        {
            // Reset PropDefId etc. to -1
            _PropertyDefId_Thumbnail = _PropertyDefId_LibRoot = _PropertyDefId_FactoryInstanceId = _PropertyDefId_FactoryAssetTag = _PropertyDefId_FactoryKeyParameters
                = _PropertyDefId_FactoryInstanceData = _PropertyDefId_FactoryAssetData = _CustomObjectDefId_AssetObject = _CustomObjectDefId_LayoutObject = -1;
        }


        /// <summary>
        /// Every read runs a new server search and nothing is cached, so a caller that needs the
        /// list more than once should keep the result.
        /// </summary>
        internal static List<Folder> AllFactoryLibraryRoots
        {
            get
            {
                return SearchAllVaultAssetLibs();
            }
        }


        /// <summary>
        /// Makes the folder's library-root value match isRoot and writes only when it differs. It
        /// does nothing if the folder or any needed service is null. Reading
        /// LibraryRootPropertyDefId can throw InvalidOperationException when the vault lacks the
        /// definition.
        /// </summary>
        internal static void SetFactoryAssetLlibraryRoot(Folder folder, bool isRoot)
        {
            if (folder == null
                || VaultConnectionMgr.VaultConnection == null
                || VaultConnectionMgr.DocumentExtSrv == null
                || VaultConnectionMgr.PropertySrv == null)
                return;

            if (LibraryRootPropertyDefId == -1)
                return;


            long[] fileIds = new long[] { folder.Id };
            long[] propDefIds = new long[] { LibraryRootPropertyDefId };
            // Reads the one property for the one folder; the entity class "FLDR" selects folders.
            var propArray = VaultConnectionMgr.PropertySrv.GetProperties("FLDR", fileIds, propDefIds);
            // The folder has no value yet. Clearing then needs no work. Setting only attaches the
            // definition to the folder and returns, so this call leaves the value itself unset.
            if (propArray == null || propArray.Count() <= 0 || propArray[0].Val == null)
            {
                if (isRoot == false)
                    return;

                VaultConnectionMgr.DocumentExtSrv.UpdateFolderPropertyDefinitions(fileIds, propDefIds, null);
                return;
            }

            // If the cast fails, the exception is swallowed and the stored value counts as false.
            // For example, a non-bool value with isRoot true gets overwritten with true.
            bool isRootValue = false;
            try
            {
                isRootValue = (bool)propArray[0].Val;
            }
            catch (Exception exp) { }
            if (isRootValue == isRoot)
                return;


            // Builds one value set for the one folder; the outer array lines up with fileIds by
            // index.
            PropInstParam propInst = new PropInstParam();
            propInst.PropDefId = LibraryRootPropertyDefId;
            propInst.Val = isRoot;
            PropInstParamArray propParamArray = new PropInstParamArray();
            propParamArray.Items = new PropInstParam[] { propInst };
            PropInstParamArray[] updateProArray = new PropInstParamArray[] { propParamArray };

            VaultConnectionMgr.DocumentExtSrv.UpdateFolderProperties(fileIds, updateProArray);
            return;
        }

        /// <summary>
        /// Opens the Vault folder picker with linked folders hidden. It returns null on cancel or
        /// an empty selection; otherwise it fetches the web-service Folder by the picked folder's
        /// Id.
        /// </summary>
        internal static Folder SelectVaultFolder()
        {
            SelectVaultFolderSettings settings = new SelectVaultFolderSettings(VaultConnectionMgr.VaultConnection);

            settings.ShowLinkedFolders = false;
            settings.Caption = Resource.SelectFactoryLibraryRootDialog_Title;
            // Every folder is selectable, because CanFolderBeSelected returns true for any input.
            settings.OptionsExtensibility.CanSelectFolderHandler = new Func<Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities.Folder, string, bool>(CanFolderBeSelected);

            SelectVaultFolderResults result = Library.SelectVaultFolder(settings);
            if (result == null || result.SelectedFolder == null)
                return null;

            return VaultConnectionMgr.DocumentSrv.GetFolderById(result.SelectedFolder.Id);
        } // SelectVaultFolder()


        /// <summary>
        /// Resolved on first read from a fixed system name. GetPropertyDefIdBySystemName throws
        /// when the definition is absent, so a failure is never cached and the next read tries
        /// again.
        /// </summary>
        internal static long LibraryRootPropertyDefId
        {
            get
            {
                if (_PropertyDefId_LibRoot != -1)
                    return _PropertyDefId_LibRoot;

                _PropertyDefId_LibRoot = GetPropertyDefIdBySystemName(
                    "37418b36-d7a8-4ac0-bcf1-fd6b8c6e679c");

                return _PropertyDefId_LibRoot;
            }
        } // LibraryRootPropertyDefId

        /// <summary>
        /// Same lazy lookup and throwing behaviour as LibraryRootPropertyDefId, for the instance ID
        /// property stored on links.
        /// </summary>
        internal static long FactoryInstanceIdDefId
        {
            get
            {
                if (_PropertyDefId_FactoryInstanceId != -1)
                    return _PropertyDefId_FactoryInstanceId;

                _PropertyDefId_FactoryInstanceId =GetPropertyDefIdBySystemName(
                    "A088FC2A-810E-4EB5-A8D6-C7F5C2D3B59A");

                return _PropertyDefId_FactoryInstanceId;
            }
        }
        
        
        /// <summary>
        /// Same pattern, for the instance data property read from links.
        /// </summary>
        internal static long FactoryInstanceDataDefId
        {
            get
            {
                if (_PropertyDefId_FactoryInstanceData != -1)
                    return _PropertyDefId_FactoryInstanceData;

                _PropertyDefId_FactoryInstanceData = GetPropertyDefIdBySystemName(
                    "99E48B8F-639F-4FE9-B4D9-D362116F696A");

                return _PropertyDefId_FactoryInstanceData;
            }
        }


        /// <summary>
        /// Same pattern, for the asset data property that GetAssetDataForAssetObject reads from
        /// files.
        /// </summary>
        internal static long FactoryAssetDataDefId
        {
            get
            {
                if (_PropertyDefId_FactoryAssetData != -1)
                    return _PropertyDefId_FactoryAssetData;

                _PropertyDefId_FactoryAssetData = GetPropertyDefIdBySystemName(
                    "6afc846d-9f90-405d-beeb-9c91fb49f3f4");

                return _PropertyDefId_FactoryAssetData;
            }
        }

        internal static long FactoryKeyParametersDefId
        {
            get
            {
                if (_PropertyDefId_FactoryKeyParameters != -1)
                    return _PropertyDefId_FactoryKeyParameters;

                _PropertyDefId_FactoryKeyParameters = GetPropertyDefIdBySystemName(
                    "186274FF-0E0B-4628-9065-3CEB313DB32A");

                return _PropertyDefId_FactoryKeyParameters;
            }
        }

        internal static long FactoryAssetTagDefId
        {
            get
            {
                if (_PropertyDefId_FactoryAssetTag != -1)
                    return _PropertyDefId_FactoryAssetTag;

                _PropertyDefId_FactoryAssetTag = GetPropertyDefIdBySystemName(
                    "1020C7C9-923B-4463-AF58-F5D48B236452");

                return _PropertyDefId_FactoryAssetTag;
            }
        }


        /// <summary>
        /// Looked up by the plain system name "Thumbnail", with the same caching and throwing as
        /// the other property getters.
        /// </summary>
        internal static long ThumbnailDefId
        {
            get
            {
                if (_PropertyDefId_Thumbnail != -1)
                    return _PropertyDefId_Thumbnail;

                _PropertyDefId_Thumbnail = GetPropertyDefIdBySystemName("Thumbnail");

                return _PropertyDefId_Thumbnail;
            }
        } // ThumbnailDefId

        /// <summary>
        /// Unlike the property getters, a missing definition returns -1 without throwing. Nothing
        /// is cached in that case, so every later read repeats the full scan of custom object
        /// definitions.
        /// </summary>
        internal static long AssetObjectDefId
        {
            get
            {
                if (_CustomObjectDefId_AssetObject != -1)
                    return _CustomObjectDefId_AssetObject;

                CustEntDef coDef = FindCustomObjectDefinitionByName(
                    "ef995987-3b6e-4765-b830-c1f27272222c");

                if (coDef == null)
                    return -1;

                _CustomObjectDefId_AssetObject = coDef.Id;
                return _CustomObjectDefId_AssetObject;
            }
        }

        /// <summary>
        /// Same lookup as AssetObjectDefId, for the layout definition.
        /// </summary>
        internal static long LayoutObjectDefId
        {
            get
            {
                if (_CustomObjectDefId_LayoutObject != -1)
                    return _CustomObjectDefId_LayoutObject;

                CustEntDef coDef = FindCustomObjectDefinitionByName(
                    "d7077a53-535c-497c-b97c-56b407d826cf");

                if (coDef == null)
                    return -1;

                _CustomObjectDefId_LayoutObject = coDef.Id;
                return _CustomObjectDefId_LayoutObject;
            }
        }


        /// <summary>
        /// Pages through the search. Each call fills status and advances the bookmark passed by
        /// ref, and the loop runs until the collected count reaches TotalHits or a page comes back
        /// empty. For example, 250 hits returned 100 at a time take three calls: after them the
        /// count is 100, 200, then 250, and the loop stops because 250 is not greater than 250.
        /// </summary>
        private static List<Autodesk.Connectivity.WebServices.Folder> SearchAllVaultAssetLibs()
        {
            // An empty bookmark starts the search at the first page.
            const String PAGING_BOOKMARK_NULL = "";
            List<Autodesk.Connectivity.WebServices.Folder> allRootFolders = new List<Autodesk.Connectivity.WebServices.Folder>();
            // An empty list, never null, is returned when the service or the search condition is
            // missing.
            if (VaultConnectionMgr.DocumentSrv == null)
                return allRootFolders;

            SrchCond assetLibSearch = CreateAssetLibSearchCondition();
            if (assetLibSearch == null)
                return allRootFolders;

            /********************************************************************************
             * Call the search method *******************************************************/
            String bookmark = PAGING_BOOKMARK_NULL;
            SrchStatus status = null;

            // Search the folders
            SrchCond[] srchConds = new SrchCond[] { assetLibSearch };
            // status is null only before the first call, which guarantees at least one request.
            while (status == null || status.TotalHits > allRootFolders.Count)
            {
                Folder[] folders = VaultConnectionMgr.DocumentSrv.FindFoldersBySearchConditions(
                                srchConds,
                                null,
                                null,
                                true,
                                ref bookmark,
                                out status);

                // Stopping on an empty page keeps the loop from running forever if TotalHits
                // exceeds what the server actually returns.
                if (folders == null || folders.Count( )<= 0)
                    break;

                allRootFolders.AddRange(folders);
            }
            
            return allRootFolders;
         
        }


        /// <summary>
        /// Builds one must-match condition: the library-root property equals the vault's boolean
        /// true text. Returns null when the definition ID is -1.
        /// </summary>
        private static SrchCond CreateAssetLibSearchCondition()
        {
            if (LibraryRootPropertyDefId == -1)
                return null;

            SrchCond assetLibSearch = new Autodesk.Connectivity.WebServices.SrchCond();
            assetLibSearch.PropDefId = LibraryRootPropertyDefId;
            assetLibSearch.PropTyp = PropertySearchType.SingleProperty;
            assetLibSearch.SrchOper = VaultConstMgr.SEARCHOPERATOR_EQUALS; /*	is	*/
            assetLibSearch.SrchRule = SearchRuleType.Must;
            assetLibSearch.SrchTxt = VaultConstMgr.VAULT_BOOL_TEXT_TRUE;

            return assetLibSearch;
        }


        /// <summary>
        /// Accepts any folder and path.
        /// </summary>
        private static bool CanFolderBeSelected(Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities.Folder  testFolder, string testFolderPath)
        {
            return true;
        }

        /// <summary>
        /// Throws instead of returning -1, so a vault without the factory definitions surfaces the
        /// resource error message to the caller.
        /// </summary>
        private static long GetPropertyDefIdBySystemName(string propertySystemName)
        {
            var defInfo = VaultConnectionMgr.PropMgr.GetPropertyDefinitionBySystemName(
                    propertySystemName);

            if (defInfo == null)
                throw new InvalidOperationException(Resource.ErrorMessage_VaultIsNotForFactory);

            return defInfo.Id;
        }
        /// <summary>
        /// Scans all custom entity definitions in a linear pass and compares Name with a
        /// case-sensitive invariant comparison. It returns the first match, or null if none matches
        /// or the service is unavailable.
        /// </summary>
        private static CustEntDef FindCustomObjectDefinitionByName(string coDefName)
        {
            if (VaultConnectionMgr.CustomObjectSrv == null)
                return null;

            var coDefList = VaultConnectionMgr.CustomObjectSrv.GetAllCustomEntityDefinitions();
            foreach (var oneCoDef in coDefList)
            {
                if (String.Compare(oneCoDef.Name, coDefName, StringComparison.InvariantCulture) == 0)
                    return oneCoDef;
            }

            return null;
        }


        /// <summary>
        /// True only when both definitions are found. Checks stop at the first -1, so one call can
        /// trigger up to two full definition scans.
        /// </summary>
        internal static bool IsCustomObjectDefinitionReady
        {
            get
            {
                if (AssetObjectDefId == -1)
                    return false;
                if (LayoutObjectDefId == -1)
                    return false;

                return true;
            }
        }
        
    }
}
