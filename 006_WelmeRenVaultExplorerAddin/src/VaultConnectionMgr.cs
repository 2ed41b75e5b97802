/*
 * Static access point to the current Vault connection and the services reached through it.
 * VaultConnection is set at log on and cleared at log off by the extension class. Each accessor
 * reads it at call time, so it returns null whenever no connection, or for the web services no
 * WebServiceManager, is present. Callers then fail on first use unless they check, as
 * FactoryVaultInitUtils relies on its catch block to report.
 */
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Services.Connection;

namespace WelmeRen.VaultExplorer.Addin
{
    class VaultConnectionMgr
    {
        #region Singleton

        /// <summary>
        /// Null before log on and after log off; while it is null, every accessor below returns
        /// null.
        /// </summary>
        public static Connection VaultConnection
        {
            get;
            set;
        }

        public static CustomEntityService CustomObjectSrv
        {
            get
            {
                if (VaultConnection == null || VaultConnection.WebServiceManager == null)
                {
                    return null;
                }
                return VaultConnection.WebServiceManager.CustomEntityService;
            }
        }

        /// <summary>
        /// Checks only the connection, since the property manager hangs directly off it rather than
        /// off the WebServiceManager.
        /// </summary>
        public static IPropertyManager PropMgr
        {
            get 
            {
                return VaultConnection == null ? null : VaultConnection.PropertyManager; 
            }
        }

        public static DocumentService DocumentSrv
        {
            get
            {
                if (VaultConnection == null || VaultConnection.WebServiceManager == null)
                {
                    return null;
                }
                return VaultConnection.WebServiceManager.DocumentService;
            }
        }

        public static DocumentServiceExtensions DocumentExtSrv
        {
            get
            {
                if (VaultConnection == null || VaultConnection.WebServiceManager == null)
                {
                    return null;
                }
                return VaultConnection.WebServiceManager.DocumentServiceExtensions;
            }
        }

        public static PropertyService PropertySrv
        {
            get
            {
                if (VaultConnection == null || VaultConnection.WebServiceManager == null)
                {
                    return null;
                }
                return VaultConnection.WebServiceManager.PropertyService;
            }
        }

        

        /// <summary>
        /// Returns the same DocumentService as DocumentSrv, under a name for code that works with
        /// links.
        /// </summary>
        public static DocumentService LinkSrv
        {
            get
            {
                if (VaultConnection == null || VaultConnection.WebServiceManager == null)
                {
                    return null;
                }
                return VaultConnection.WebServiceManager.DocumentService;
            }
        }
        #endregion
    }
}
