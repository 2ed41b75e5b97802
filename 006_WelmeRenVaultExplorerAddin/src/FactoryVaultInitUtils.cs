/*
 * Creates the factory data schema in the connected vault: two custom object definitions, a set of
 * user-defined properties (UDPs) on files, folders, custom objects and links, and an extra
 * content-source mapping on the system Thumbnail property. InitailizeFactoryVault calls the
 * helpers in a fixed order. Each helper first looks up its item by system name and creates it only
 * when it is missing, then shows an "added" or "already exist" message, so a second run only
 * reports what is already there. Every server call goes through the static VaultConnectionMgr
 * accessors, which need the connection that is set at log on. CreateCSPCfgDefs builds the
 * read-only file mapping used both for new UDPs and for the thumbnail mapping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Forms;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;
using WelmeRen.VaultExplorer.Addin.Properties;

namespace WelmeRen.VaultExplorer.Addin
{
    class FactoryVaultInitUtils
    {
        /// <summary>
        /// Item name shown in the messages for the thumbnail mapping step; INTERNAL_COMMAND is the
        /// caption of every message and error dialog in this class.
        /// </summary>
        private const string THUMBNAIL_MAPPING = "Thumbnail mapping";
        private const string INTERNAL_COMMAND = "Northwind Internal Command";

        #region Message Format
        /// <summary>
        /// {0} receives a display name, e.g. "'Factory Asset' already exist."
        /// </summary>
        private const string EXIST_MESSAGE = "'{0}' already exist.";
        private const string ADD_MESSAGE = "'{0}' added successfully.";
        #endregion

        #region Internal Use Only

        /// <summary>
        /// Steps run top to bottom against the server with no rollback: if one step throws, the
        /// items already created stay, the later ones are skipped, and a rerun reports the earlier
        /// ones as existing.
        /// </summary>
        internal static void InitailizeFactoryVault()
        {
            try
            {
                // The custom object definitions come first; their icons come from the add-in
                // resources and are uploaded as icon bytes.
                AddFactoryCustomObjectDef(VaultConstMgr.SYSTEMNAME_FACTORYASSETOBJECT,
                                          VaultConstMgr.DISPLAYNAME_FACTORYASSETOBJECT,
                                          Resource.Asset);

                AddFactoryCustomObjectDef(VaultConstMgr.SYSTEMNAME_FACTORYLAYOUTOBJECT,
                                          VaultConstMgr.DISPLAYNAME_FACTORYLAYOUTOBJECT,
                                          Resource.Layout);

                // The only property attached to two entity classes, so it calls the array overload
                // directly; its content-source mapping is still created for files only, because
                // CreateCSPCfgDefs always uses the file entity class.
                AddFactoryPropertyDef(new string[] { VaultConstMgr.EntityClass_File, VaultConstMgr.EntityClass_CustomObject },
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETID, 
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETID,
                                      VaultConstMgr.CSPNAME_FACTORYASSETID,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETID,
                                      DataType.String,
                                      false,
                                      null);

                // An Image property whose moniker ends in "image", matching DataType.Image.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_File, 
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETDATA, 
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETDATA,
                                      VaultConstMgr.CSPNAME_FACTORYASSETDATA,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETDATA,
                                      DataType.Image,
                                      false,
                                      null);

                AddFactoryPropertyDef(VaultConstMgr.EntityClass_File,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETCONSUMABLEVERSION,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETCONSUMABLEVERSION,
                                      VaultConstMgr.CSPNAME_FACTORYASSETCONSUMABLEVERSION,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETCONSUMABLEVERSION,
                                      DataType.String,
                                      false,
                                      null);

                AddFactoryPropertyDef(VaultConstMgr.EntityClass_File,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETVERSION,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETVERSION,
                                      VaultConstMgr.CSPNAME_FACTORYASSETVERSION,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETVERSION,
                                      DataType.String,
                                      false,
                                      null);

                // The only file property created as searchable.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_File,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETSEARCHTEXT,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETSEARCHTEXT,
                                      VaultConstMgr.CSPNAME_FACTORYASSETSEARCHTEXT,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETSEARCHTEXT,
                                      DataType.String,
                                      true,
                                      null);

                // The only file property given a default value, false.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_File,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETWITH2D,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETWITH2D,
                                      VaultConstMgr.CSPNAME_FACTORYASSETWITH2D,
                                      VaultConstMgr.CSPMONIKER_FACTORYASSETWITH2D,
                                      DataType.Bool,
                                      false,
                                      false);

                // A null CSP name means no content-source mapping is created; this folder flag
                // defaults to true.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_Folder,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETLIBRARYROOT,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETLIBRARYROOT,
                                      null,
                                      null,
                                      DataType.Bool,
                                      false,
                                      true);

                // The link properties get no content-source mapping; the ID, key parameter and tag
                // properties are searchable.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_Link,
                                      VaultConstMgr.SYSTEMNAME_FACTORYINSTANCEID,
                                      VaultConstMgr.DISPLAYNAME_FACTORYINSTANCEID,
                                      null,
                                      null,
                                      DataType.String,
                                      true,
                                      null);

                AddFactoryPropertyDef(VaultConstMgr.EntityClass_Link,
                                      VaultConstMgr.SYSTEMNAME_FACTORYKEYPARAMETERS,
                                      VaultConstMgr.DISPLAYNAME_FACTORYKEYPARAMETERS,
                                      null,
                                      null,
                                      DataType.String,
                                      true,
                                      null);

                AddFactoryPropertyDef(VaultConstMgr.EntityClass_Link,
                                      VaultConstMgr.SYSTEMNAME_FACTORYASSETTAG,
                                      VaultConstMgr.DISPLAYNAME_FACTORYASSETTAG,
                                      null,
                                      null,
                                      DataType.String,
                                      true,
                                      null);

                // Image data on links; not searchable and with no default.
                AddFactoryPropertyDef(VaultConstMgr.EntityClass_Link,
                                      VaultConstMgr.SYSTEMNAME_FACTORYINSTANCEDATA,
                                      VaultConstMgr.DISPLAYNAME_FACTORYINSTANCEDATA,
                                      null,
                                      null,
                                      DataType.Image,
                                      false,
                                      null);

                // Runs last, but it depends only on the existing system Thumbnail property, not on
                // anything created above.
                UpdateThumbnailPropertyMapping();
            }
            catch (Exception ex)
            {
                // One error dialog covers any failing step, including null service accessors when
                // no connection is set.
                Library.ShowError(ex, INTERNAL_COMMAND);
            }
        }

        /// <summary>
        /// This method configures factory udps.
        /// </summary>
        /// <param name="udpSystemName">The UDP system name. It will also be displayed on the web UI as a column name.</param>
        /// <param name="udpDisplayName">The UDP display name.</param>
        /// <param name="cspName">The CSP name. If not given, the device won't be enabled.</param>
        /// <param name="cspMoniker">The CSP moniker. If not given, the device won't be enabled.</param>
        /// <param name="dataType">The UDP data type.</param>
        /// <param name="searchable">if true, it will be available in advanced search dialog.</param>
        /// <param name="defaultValue">the default value.</param>
        private static void AddFactoryPropertyDef(string entityClass,
                                                  string udpSystemName,
                                                  string udpDisplayName,
                                                  string cspName,
                                                  string cspMoniker,
                                                  DataType dataType,
                                                  bool searchable,
                                                  object defaultValue)
        {
            // Wraps the single entity class in a one-element array so that both overloads share
            // one code path.
            AddFactoryPropertyDef(new string[] { entityClass },
                                  udpSystemName,
                                  udpDisplayName,
                                  cspName,
                                  cspMoniker,
                                  dataType,
                                  searchable,
                                  defaultValue);
        }

        /// <summary>
        /// The existence check uses only the system name: an existing definition with that name is
        /// left unchanged even if its type, entity classes or mapping differ from the arguments.
        /// </summary>
        private static void AddFactoryPropertyDef(string[] entityClasses,
                                                  string udpSystemName,
                                                  string udpDisplayName,
                                                  string cspName,
                                                  string cspMoniker,
                                                  DataType dataType,
                                                  bool searchable,
                                                  object defaultValue)
        {
            PropertyDefinition existingUDP = VaultConnectionMgr.PropMgr.GetPropertyDefinitionBySystemName(udpSystemName);
            if (existingUDP == null)
            {
                // cspMoniker is read only when cspName is non-null, so a moniker without a name is
                // ignored.
                EntClassCtntSrcPropCfg[] cspCfgDef = cspName == null ? null : CreateCSPCfgDefs(cspName, cspMoniker, dataType);
                VaultConnectionMgr.PropertySrv.AddPropertyDefinition(udpSystemName,
                                                                    udpDisplayName,
                                                                    dataType,
                                                                    searchable,
                                                                    true,
                                                                    defaultValue,
                                                                    entityClasses,
                                                                    cspCfgDef,
                                                                    null,
                                                                    null);
                // The message uses the display name, while the lookup above used the system name.
                ShowAddedMessage(udpDisplayName);
            }
            else
            {
                ShowExistMessage(udpDisplayName);
            }
        }

        /// <summary>
        /// Custom object definitions are matched by coSystemName against each definition's Name; a
        /// missing one is created with coDisplayName for both display-name arguments.
        /// </summary>
        private static void AddFactoryCustomObjectDef(string coSystemName,
                                                      string coDisplayName,
                                                      Icon coIcon)
        {
            if (FindCustomObjectDefinitionByName(coSystemName) == null)
            {
                // With a null icon the ByteArray is sent with its Bytes left unset.
                ByteArray bitmap = new ByteArray();
                if (coIcon != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Icon.Save writes the icon in .ico format into the memory stream, and
                        // ToArray copies out the full buffer.
                        coIcon.Save(stream);
                        bitmap.Bytes = stream.ToArray();
                    }
                }
                VaultConnectionMgr.CustomObjectSrv.AddCustomEntityDefinition(coSystemName, coDisplayName, coDisplayName, bitmap, null);

                ShowAddedMessage(coDisplayName);
            }
            else
            {
                ShowExistMessage(coDisplayName);
            }
        }

        /// <summary>
        /// Adds the factory content source as one more mapping on the system Thumbnail property. It
        /// returns with no message when the property or its info cannot be found, and with an
        /// "already exist" message when a mapping from the factory provider is already present.
        /// </summary>
        private static void UpdateThumbnailPropertyMapping()
        {
            PropertyDefinition thumbnailProptery = VaultConnectionMgr.PropMgr.GetPropertyDefinitionBySystemName(VaultConstMgr.SYSTEMNAME_THUMBNAIL);
            if (thumbnailProptery == null)
            {
                return;
            }

            // Only the file entity class is queried, and only for the thumbnail property's id.
            PropDefInfo[] propDefInfos = VaultConnectionMgr.PropertySrv.GetPropertyDefinitionInfosByEntityClassId(VaultConstMgr.EntityClass_File,
                                                                                                                  new long[] { thumbnailProptery.Id });
            if (propDefInfos == null || propDefInfos.Length == 0)
            {
                return;
            }

            // A single id was requested, so the first entry is the thumbnail's info.
            PropDefInfo propDefInfo = propDefInfos[0];
            if (propDefInfo == null)
            {
                return;
            }

            // Any mapping whose content source id equals CSP_PROVIDER_ID counts as present,
            // whatever its moniker or entity class, so the mapping is never appended twice.
            foreach (EntClassCtntSrcPropCfg entClassCtntSrcPropCfg in propDefInfo.EntClassCtntSrcPropCfgArray)
            {
                foreach (CtntSrcPropDef ctntSrcPropDef in entClassCtntSrcPropCfg.CtntSrcPropDefArray)
                {
                    if (ctntSrcPropDef.CtntSrcId == VaultConstMgr.CSP_PROVIDER_ID)
                    {
                        ShowExistMessage(THUMBNAIL_MAPPING);
                        return;
                    }
                }
            }

            // The existing mappings are kept first and the factory one is appended, so the update
            // replaces the mapping list with a superset of the old one.
            EntClassCtntSrcPropCfg[] factoryCfgs = CreateCSPCfgDefs(VaultConstMgr.CSPNAME_THUMBNAIL,
                                                                    VaultConstMgr.CSPMONIKER_THUMBNAIL,
                                                                    DataType.Image);
            List<EntClassCtntSrcPropCfg> cfgList = new List<EntClassCtntSrcPropCfg>();
            cfgList.AddRange(propDefInfo.EntClassCtntSrcPropCfgArray);
            cfgList.AddRange(factoryCfgs);

            // The display name is passed back unchanged, so only the mapping list changes.
            VaultConnectionMgr.PropertySrv.UpdateSystemPropertyDefinition(thumbnailProptery.Id,
                                                                          thumbnailProptery.DisplayName,
                                                                          false,
                                                                          cfgList.ToArray(),
                                                                          null);
            ShowAddedMessage(THUMBNAIL_MAPPING);
        }

        private static void ShowExistMessage(string itemName)
        {
            Library.ShowMessage(string.Format(EXIST_MESSAGE, itemName), INTERNAL_COMMAND);
        }

        private static void ShowAddedMessage(string itemName)
        {
            Library.ShowMessage(string.Format(ADD_MESSAGE, itemName), INTERNAL_COMMAND);
        }

        /// <summary>
        /// A linear scan over every custom entity definition; it returns the first case-sensitive
        /// match under the invariant culture, or null when none matches or the list is empty.
        /// </summary>
        private static CustEntDef FindCustomObjectDefinitionByName(string coDefName)
        {
            foreach(CustEntDef singleCustEntDef in VaultConnectionMgr.CustomObjectSrv.GetAllCustomEntityDefinitions())
            {
                if (string.Compare(singleCustEntDef.Name, coDefName, StringComparison.InvariantCulture) == 0)
                {
                    return singleCustEntDef;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one file-class configuration holding one content-source property.
        /// CanCreateNewArray, MapDirectionArray, MapTypArray and PriorityArray are parallel to
        /// CtntSrcPropDefArray, so each has exactly one element for index 0, and adding a second
        /// source property means extending all of them.
        /// </summary>
        private static EntClassCtntSrcPropCfg[] CreateCSPCfgDefs(string displayName, string moniker, DataType dataType)
        {
            CtntSrcPropDef ctntSrcPropDef = new CtntSrcPropDef();
            ctntSrcPropDef.CanCreateNew = false;
            ctntSrcPropDef.Classification = Classification.None;
            // UpdateThumbnailPropertyMapping searches for this provider id to detect an existing
            // factory mapping.
            ctntSrcPropDef.CtntSrcId = VaultConstMgr.CSP_PROVIDER_ID;
            ctntSrcPropDef.CtntSrcDefTyp = CSPDefTypes.Factory;
            // Read-only mapping: values flow from the file's content source into the property, and
            // CanCreateNew false means the mapping cannot add new content properties.
            ctntSrcPropDef.MapDirection = AllowedMappingDirection.Read;
            ctntSrcPropDef.DispName = displayName;
            ctntSrcPropDef.Moniker = moniker;
            ctntSrcPropDef.Typ = dataType;

            EntClassCtntSrcPropCfg entClassCtntSrcPropCfg = new EntClassCtntSrcPropCfg();
            entClassCtntSrcPropCfg.CanCreateNewArray = new bool[] { false };
            // Always the file class, whatever entity classes the UDP itself is attached to.
            entClassCtntSrcPropCfg.EntClassId = VaultConstMgr.EntityClass_File;
            entClassCtntSrcPropCfg.CtntSrcPropDefArray = new CtntSrcPropDef[] { ctntSrcPropDef };
            entClassCtntSrcPropCfg.MapDirectionArray = new MappingDirection[] { MappingDirection.Read };
            entClassCtntSrcPropCfg.MapTypArray = new MappingType[] { MappingType.SingleValue };
            entClassCtntSrcPropCfg.PriorityArray = new int[] { VaultConstMgr.CSP_PRIORITY };
            return new EntClassCtntSrcPropCfg[] { entClassCtntSrcPropCfg };
        }
        #endregion
    }
}
