/*
 * Locates the external helper executables and the bundled server runtime, and keeps that server
 * registered for the current user. A static constructor loads a string map from a config file
 * beside the assembly, or else from an embedded copy. The Location entry in that map then roots
 * every executable path, the PATH prefix, the registration tool and the ini file. Registration is
 * checked in the current user's registry under a name read from the runtime's ini file and cached
 * for later calls.
 */
using WelmeRen.Core.AssetPublish.Exception;
using WelmeRen.Core.Main;
using WelmeRen.Core.Properties;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows;
using System.Globalization;
using WelmeRen.Collections;
using WelmeRen.Utils;
using WelmeRen.Core.Misc;
using System.Collections.Generic;

namespace WelmeRen.Core.Misc
{
    public static class InventorServerUtil
    {
        /// <summary>
        /// Filled once by the static constructor and read by SharedUtilitiesLocation.
        /// </summary>
        private static Dictionary<string, string> m_configDictionary = null;

        private const string AssetInstanceEXE = @"FactoryAssetInstanceCreator.exe";
        private const string Publish2DAssetEXE = @"InvAssetCreator.exe";
        private const string CreateInstanceNWCModelEXE = @"InvAssetInstanceNWCCreator.exe";
        private const string Publish3DAssetEXE = @"DwgAssetCreator.exe";
        private const string InvAssetUpdateEXE = @"InvAssetUpdater.exe";
        // global variable, caching the name for future reference.
        private static string InventorServerRegistryName = string.Empty;
        /// <summary>
        /// A config file next to the assembly is used ahead of the embedded resource. Any load
        /// error is rethrown, which makes the type initializer fail, so every later use of this
        /// class throws TypeInitializationException.
        /// </summary>
        static InventorServerUtil()
        {
            string configurationFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "InventorServerClients.config");
            Stream configurationStream = null;
            try
            {
                if (File.Exists(configurationFilename))
                {
                    configurationStream = new FileStream(configurationFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                else
                {
                    configurationStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WelmeRen.Core.Misc.InventorServerClients.config");
                }

                if (configurationStream != null)
                {
                    m_configDictionary = SerializableUtil.Load<SerializableDictionary<string, string>>(configurationStream);
                }
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception);
                Debug.Assert(false, exception.Message);
                throw;
            }
            finally
            {
                if ( configurationStream != null)
                {
                    configurationStream.Dispose();
                }
            }
        }

        public static string SharedUtilitiesLocation
        {
            get
            {
                // Environment variables in the stored location are expanded, so a value such as
                // %ProgramFiles%\Tools becomes a full folder path.
                return Environment.ExpandEnvironmentVariables(m_configDictionary["Location"]);
            }
        }
        /// <summary>
        /// Each executable path below is the expanded location joined with a fixed file name.
        /// </summary>
        public static string AssetInstanceCreatorExecutable
        {
            get
            {
                return Path.Combine(InventorServerUtil.SharedUtilitiesLocation, AssetInstanceEXE);
            }
        }
        public static string Asset2DCreatorExecutable 
        {
            get
            {
                return Path.Combine(InventorServerUtil.SharedUtilitiesLocation, Publish2DAssetEXE);
            }
        }
        public static string AssetInstanceNWCModelCreatorExecutable
        {
            get
            {
                return Path.Combine(InventorServerUtil.SharedUtilitiesLocation, CreateInstanceNWCModelEXE);
            }
        }
        public static string InvAssetUpdateExecutable
        {
            get
            {
                return Path.Combine(InventorServerUtil.SharedUtilitiesLocation, InvAssetUpdateEXE);
            }
        }
        public static string Asset3DCreatorExecutable
        {
            get
            {
                return Path.Combine(InventorServerUtil.SharedUtilitiesLocation, Publish3DAssetEXE);
            }
        }

        #region InventorPathRegistration

        /// <summary>
        /// Prepends the runtime's bin folder to the child process's PATH. The StartsWith check
        /// stops repeated calls from stacking copies: with PATH C:\Windows the result is
        /// &lt;location&gt;\Inventor Server\bin;C:\Windows, and a second call leaves it as it is. A
        /// null start info is ignored.
        /// </summary>
        public static void MakeInventorServerBinFirstInPATH(ProcessStartInfo startInfo)
        {
            if (startInfo == null)
            {
                return;
            }
            string inventorServerBin = Path.Combine(SharedUtilitiesLocation, @"Inventor Server\bin");
            string path = startInfo.EnvironmentVariables["PATH"];  // adding new to existing local env PATH variable
            if (!path.StartsWith(inventorServerBin, StringComparison.OrdinalIgnoreCase))
            {
                path = inventorServerBin + ";" + path; // set location at beginning so we have priority.   
                startInfo.EnvironmentVariables["PATH"] = path;
            }
        }
        /// <summary>
        /// Runs the registration tool only when the registry check fails. It does not check again
        /// afterwards, and errors from starting the tool reach the caller.
        /// </summary>
        public static void EnsureInventorServerRegistered(string inventorServerRegistryName)
        {
            // only register if not already registered
            if (!InventorServerIsRegistered(inventorServerRegistryName))
            {
                RegisterInventorServer();
            }
            // let exception go
        }

        /// <summary>
        /// Builds a message in fixed English that tells developers which ClientName the ini file
        /// must carry for the given registry name.
        /// </summary>
        private static string GetInventorServerNotRegisteredMessage(string inventorServerRegistryName)
        {
            var message = new StringBuilder("Inventor Server not registered after calling RegisterInventorServer.\n\n");   // Not localized
            message.AppendFormat(CultureInfo.CurrentCulture, "Developers should ensure that the Inventor.ini file in Inventor Server\\Bin has ClientName set to '{0}'\n",
                inventorServerRegistryName);  // Not localized
            return message.ToString();
        }

        /// <summary>
        /// Looks under the current user's software key named after the given registry name. A
        /// missing key, or a Registered value of 0, means not registered; any nonzero number counts
        /// as registered.
        /// </summary>
        private static bool InventorServerIsRegistered(string inventorServerRegistryName)
        {
            string keyName = @"Software\Autodesk\" + inventorServerRegistryName + @"\Current Version";
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(keyName))
            {
                if (rk != null)
                {
                    if (Convert.ToBoolean(rk.GetValue("Registered", 0)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Starts the registration tool from the bin folder with /install and blocks the calling
        /// thread until the tool exits.
        /// </summary>
        private static void RegisterInventorServer()
        {
            // get the command line to register
            string baseFolder = InventorServerUtil.SharedUtilitiesLocation;
            string registrationTool = @"Inventor Server\Bin\RegisterInventorServer.exe";
            string pathRI = Path.Combine(baseFolder, registrationTool);
            string argumentRI = @"/install";

            // execute it and wait
            var proc = Process.Start(pathRI, argumentRI);
            proc.WaitForExit();
            // let any exceptions go
        }
        /// <summary>
        /// Read name from inventor.ini file.
        /// </summary>
        /// <returns></returns>
        public static string GetInventorServerRegistryName()
        {
            // The cache is set only after a successful read, so a failed call reads the file again
            // next time.
            if (string.IsNullOrEmpty(InventorServerRegistryName))
            {
                string baseFolder = InventorServerUtil.SharedUtilitiesLocation;
                string inventorIniFile = @"Inventor Server\Bin\Inventor.ini";
                string configFile = Path.Combine(baseFolder, inventorIniFile);
                int capacity = 200;
                string section = @"Autodesk Inventor Installation Options";
                string key = @"ClientName";

                if (File.Exists(configFile))
                {
                    try
                    {
                        StringBuilder name = new StringBuilder(capacity);
                        // GetPrivateProfileString copies at most the buffer size into name and
                        // returns the number of characters written. A result of 0 means the key is
                        // absent or empty, and that is reported as an error.
                        if (WinAPI.NativeMethods.GetPrivateProfileString(section, key, "", name, capacity, configFile) > 0)
                        {
                            InventorServerRegistryName = name.ToString();
                        }
                        else
                        {
                            
                            // Each AssetPublishException thrown here carries a MessageID equal to
                            // the name of its resource string.
                            var exception =  new AssetPublishException(string.Format(CultureInfo.CurrentCulture, Resource.InventorServer_EmptyKeyError, key))
                            {
                                MessageID = "InventorServer_EmptyKeyError"
                            };
                            throw exception;
                        }
                    }
                    catch (AssetPublishException)
                    {
                        // Rethrown unchanged so the general handler below does not wrap the
                        // empty-key error as a read failure.
                        throw;
                    }
                    catch (Exception e)
                    {
                        // just exception read, no need to trace.
                        var exception =  new AssetPublishException(string.Format(CultureInfo.CurrentCulture, Resource.InventorServer_FileReadExceptionError), e)
                        {
                            MessageID = "InventorServer_FileReadExceptionError"
                        };
                        throw exception;
                    }
                }
                else
                {
                    // A missing ini file is reported with its full path in the message.
                    var exception =  new AssetPublishException(string.Format(CultureInfo.CurrentCulture, Resource.InventorServer_MissingInventorIniFileError, configFile))
                    {
                        MessageID = "InventorServer_MissingInventorIniFileError"
                    };
                    throw exception; 
                }
            }
            return InventorServerRegistryName;
        }
        #endregion
    }
}
