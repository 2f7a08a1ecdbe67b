using Microsoft.Win32;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Utils
{
    /// <summary>
    /// Static entry point to the native helper library. Every call goes through P/Invoke into
    /// DataFinderHelper.dll, so the library must be loaded by the static constructor before any
    /// member runs.
    /// </summary>
    public static class DataFinderHelperDll
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        private const string dfHelperDll = "DataFinderHelper.dll";

        /// <summary>
        /// Preloads the helper from the configured bin directory. The DllImport declarations name
        /// only "DataFinderHelper.dll", and Windows resolves a bare module name to a module with
        /// that name that is already loaded. Without this preload the normal DLL search path would
        /// be used instead.
        /// </summary>
        static DataFinderHelperDll()
        {
            // Flag 8 is LOAD_WITH_ALTERED_SEARCH_PATH. The helper's own dependencies are then
            // searched for in the helper's directory rather than next to the host executable.
            if (DataFinderHelperDll.LoadLibraryEx(Path.Combine(DataFinderHelperDll.GetDataFinderHelperDllPath(), "DataFinderHelper.dll"), IntPtr.Zero, 8U) == IntPtr.Zero)
            {
                // An exception thrown here surfaces as a TypeInitializationException on the first
                // use of the class. Every later use fails the same way for the life of the
                // AppDomain.
                throw new ApplicationException("Failed to load library DataFinderHelper.dll");
            }
        }

        /// <summary>
        /// Reads the bin directory from the 64-bit registry view. This keeps the lookup the same
        /// when the host runs as a 32-bit process. If the key or the value is absent, the empty
        /// default is returned.
        /// </summary>
        private static string GetDataFinderHelperDllPath()
        {
            string configRegistryPath = @"Software\National Instruments\DataFinder Server Edition";
            string dllPath = string.Empty;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey configReg = baseKey.OpenSubKey(configRegistryPath))
            {
                // With an empty binDir, Path.Combine yields just the file name, so LoadLibraryEx
                // falls back to its normal search.
                dllPath = (string)configReg?.GetValue(@"binDir", string.Empty) ?? string.Empty;
            }

            return dllPath;
        }

        /// <summary>
        /// Managed view of the native string object. Field order and sizes must match the native
        /// layout, because StringCStrW_ overlays this struct on the native pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct tUsiString
        {
            /// <summary>
            /// Only this field is used. The marshaler reads the UTF-16 text up to the first null
            /// character into a managed string.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string begin;

            /// <summary>
            /// Declared as IntPtr only to keep the struct the same size as the native layout. Its
            /// value is never read.
            /// </summary>
            public IntPtr end;

            public IntPtr storage_end;
        }


        /// <summary>
        /// Called only for its null check in StringCStrW_. The text itself is read through
        /// tUsiString.begin.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr usiStringCStrW(IntPtr str);

        /// <summary>
        /// Releases a native string object returned by the helper. It must be called only after its
        /// text has been read, and once per returned pointer.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void usiStringFree(IntPtr str);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ImportAclFromFileSystem([In][MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetBackupInformation([In][MarshalAs(UnmanagedType.LPWStr)] string backupFilePath, ref int status);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetRegisteredDataPlugins();

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ApplyNewUserDefinedModelHierarchy([In][MarshalAs(UnmanagedType.LPWStr)] string hierarchyFilePath, ref int status);


        #region DataFinder Maintenance

        /// <summary>
        /// Each native bool below uses the default Boolean marshaling, which is a 4-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool DatabaseSupportsDeferredDeletion([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CreateIndex([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ResetIndex([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool DeleteIndex([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void OptimizeIndex([MarshalAs(UnmanagedType.LPWStr)] string environmentId);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool RecreateQuickSearch([MarshalAs(UnmanagedType.LPWStr)] string environmentId);

        /// <summary>
        /// The version is passed as a uint, produced by GetVersionWithoutBuild on TdmServerVersion.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ConnectToIndex([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig, uint version);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool DatabaseContainsIndex([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CreateIndexDump([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig,
            [MarshalAs(UnmanagedType.LPWStr)] string indexDumpFileName);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool RestoreInstance([MarshalAs(UnmanagedType.LPWStr)] string environmentId, [In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig,
            [MarshalAs(UnmanagedType.LPWStr)] string indexDumpFileName, uint backupVersion, bool isMigration);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ResetCrawlerStatistics([MarshalAs(UnmanagedType.LPWStr)] string environmentId);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool UpgradeIndex([MarshalAs(UnmanagedType.LPWStr)] string environmentId);

        /// <summary>
        /// The backup time is seconds in the time base used by
        /// TimeConverter.GetUsiTimeSecondsFromDateTime, not DateTime ticks.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ConfirmAndFinalizeBackup([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig, long backupTimeInUsiSeconds,
            bool isMigration, [MarshalAs(UnmanagedType.LPWStr)] string migrationTag);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetMigrationId([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void RemoveMigrationId([In] int adaptorType, [MarshalAs(UnmanagedType.LPWStr)] string adaptorConfig);

        #endregion


        #region Upgrade

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetLegacyInstances();

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool StopLegacyInstance([In] [MarshalAs(UnmanagedType.LPWStr)] string instanceName, [In] [MarshalAs(UnmanagedType.LPWStr)] string crypticName, uint version);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool DeleteLegacyInstance([In] [MarshalAs(UnmanagedType.LPWStr)] string instanceName, [In] [MarshalAs(UnmanagedType.LPWStr)] string crypticName, uint version, bool deleteIndex);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool UpgradeLegacyIndex([In] [MarshalAs(UnmanagedType.LPWStr)] string crypticName, uint version);

        /// <summary>
        /// Reports success through the ref flag, separately from the returned string pointer. A
        /// pointer may come back regardless of the flag's value.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr UpgradeLegacyInstance([In] [MarshalAs(UnmanagedType.LPWStr)] string whitelistedApiKey, [In] [MarshalAs(UnmanagedType.LPWStr)] string configFilePath,
            uint version, [In] [MarshalAs(UnmanagedType.LPWStr)] string environmentId, bool syncConfig, ref bool success);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WriteLegacyInstanceStatisticsToIndex([In] [MarshalAs(UnmanagedType.LPWStr)] string configFilePath, uint version, [In] [MarshalAs(UnmanagedType.LPWStr)] string environmentId);

        /// <summary>
        /// Returns a bitmask of warning flags as a 64-bit value.
        /// </summary>
        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern long GetLegacyUpgradeWarnings([In] [MarshalAs(UnmanagedType.LPWStr)] string instanceName,
            [In] [MarshalAs(UnmanagedType.LPWStr)] string crypticName, uint version);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool BackupLegacyInstance([In] [MarshalAs(UnmanagedType.LPWStr)] string crypticName, uint version, [In] [MarshalAs(UnmanagedType.LPWStr)] string backupPath, bool excludeIndex);

        #endregion

        #region TOSU

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool RegisterUsiStore([MarshalAs(UnmanagedType.LPWStr)] string storeType, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string parameter);

        [DllImport(dfHelperDll, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool UnregisterUsiStore([MarshalAs(UnmanagedType.LPWStr)] string storeType, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string parameter);

        #endregion


        /// <summary>
        /// Turns a native string object into a managed string. A null object, or a null C-string
        /// pointer, gives string.Empty rather than null. It does not free the object, so the caller
        /// must call usiStringFree afterwards.
        /// </summary>
        private static string StringCStrW_(IntPtr usiString)
        {
            if (IntPtr.Zero == usiString) return string.Empty;

            IntPtr str = usiStringCStrW(usiString);
            if (IntPtr.Zero == str) return string.Empty;

            // Reads the begin field directly from the object's memory, so the text is taken before
            // the caller frees it.
            var usi = (tUsiString)Marshal.PtrToStructure(usiString, typeof(tUsiString));
            return usi.begin;
        }

        //Load helper functions

        /// <summary>
        /// Import Acl list from file system at repository path.        
        /// </summary>
        /// <param name="path">repository path</param>
        /// <param name="aclString">access control list that was read from file system in format: domain1\me:rwb
        /// domain2\you:r,domain3\there:bf</param>
        /// <returns>Bool indicating success or failure.</returns>
        public static bool ImportAclFromFileSystem(string path, out string aclString)
        {
            // Stays empty on every failure path, so callers never see null.
            aclString = string.Empty;
            var intPtr = ImportAclFromFileSystem(path);
            if (IntPtr.Zero != intPtr)
            {
                // The text is read first and then the native object is freed. Reversing these two
                // steps would read freed memory.
                aclString = StringCStrW_(intPtr);
                usiStringFree(intPtr);

                // A non-null result that holds only whitespace is reported as failure. In that
                // case aclString still holds that whitespace text.
                if (string.IsNullOrWhiteSpace(aclString))
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns information on the backup file located at the passed path.
        /// </summary>
        /// <param name="backupFilePath">path of the backup file</param>
        /// <param name="backupInfo">object containing backup meta information</param>
        /// <returns>Int containing state code of the function.</returns>
        public static int GetBackupInformation(string backupFilePath, out string backupInfo)
        {
            backupInfo = string.Empty;
            // Starts at 0 and is returned as whatever the native call leaves in it. backupInfo is
            // filled independently of this status.
            int status = 0;
            var intPtr = GetBackupInformation(backupFilePath, ref status);
            if (IntPtr.Zero != intPtr)
            {
                backupInfo = StringCStrW_(intPtr);
                usiStringFree(intPtr);
            }

            return status;
        }


        /// <summary>
        /// Returns a string containing all registered Data Plugins
        /// </summary>
        /// <returns>Serialized list containing all registered Data Plugins as string.</returns>
        public static string GetRegisteredDataPluginList()
        {
            // A null pointer yields an empty string rather than null.
            var intPtr = DataFinderHelperDll.GetRegisteredDataPlugins();
            var information = string.Empty;
            if (IntPtr.Zero != intPtr)
            {
                information = StringCStrW_(intPtr);
                usiStringFree(intPtr);
            }

            return information;
        }

        /// <summary>
        /// Applies a user defined channel hierarchy to the index.
        /// </summary>
        /// <param name="hierarchyFilePath">path of the file containing the channel hierarchy</param>
        /// <param name="containedProperties">output parameter of the contained properties that are used in at least one channel hierarchy rule</param>
        /// <returns>Int containing state code of the function.</returns>
        public static int ApplyNewUserDefinedModelHierarchy(string hierarchyFilePath, out string containedProperties)
        {
            containedProperties = string.Empty;
            int status = 0;
            // The status and the property list are separate outputs. containedProperties may be
            // filled whatever status is returned.
            var intPtr = ApplyNewUserDefinedModelHierarchy(hierarchyFilePath, ref status);
            if (IntPtr.Zero != intPtr)
            {
                containedProperties = StringCStrW_(intPtr);
                usiStringFree(intPtr);
            }

            return status;
        }
        

        #region DataFinder maintenance

        /// <summary>
        /// Returns a bool indicating whether or not the database the adaptor is connected to supports deferred deletion.
        /// </summary>  
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.</param>
        /// <returns>True if the database supports deferred deletion, false otherwise.</returns>
        public static bool DatabaseSupportsDeferredDeletion(DFAdaptorType adaptorType, string adaptorConfig)
        {
            // The enum is passed by its integer value, so the DFAdaptorType numbering must match
            // what the native side expects.
            return DatabaseSupportsDeferredDeletion((int)adaptorType, adaptorConfig);
        }

        /// <summary>
        /// Creates the file index with the specified adaptor and config.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.
        /// </param>
        public static bool CreateIndex(DFAdaptorType adaptorType, string adaptorConfig)
        {
            return CreateIndex((int)adaptorType, adaptorConfig);
        }

        /// <summary>
        /// Resets the file index with the specified adaptor and config.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.
        /// </param>
        public static bool ResetIndex(DFAdaptorType adaptorType, string adaptorConfig)
        {
            return ResetIndex((int)adaptorType, adaptorConfig);
        }

        /// <summary>
        /// Deletes the index with the specified adaptor type and adaptor configuration.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.</param>
        public static bool DeleteIndex(DFAdaptorType adaptorType, string adaptorConfig)
        {
            return DeleteIndex((int)adaptorType, adaptorConfig);
        }

        /// <summary>
        /// Optimizes the file index (only used for Lucene indices).
        /// </summary>
        /// <param name="environmentId">The uuid of the environment.</param>
        public static void OptimizeIndex(Guid environmentId)
        {
            // The Guid is passed in its default "D" format: 36 lowercase characters with hyphens,
            // for example "00000000-0000-0000-0000-000000000000". The same format is used wherever
            // an environment id is passed.
            OptimizeIndex(environmentId.ToString());
        }

        /// <summary>
        /// Recreates the quick search Lucene Index (only used for Lucene indices).
        /// </summary>
        /// <param name="environmentId">The uuid of the environment.</param>
        public static bool RecreateQuickSearch(Guid environmentId)
        {
            return RecreateQuickSearch(environmentId.ToString());
        }

        /// <summary>
        /// Connect to the file index with a specified index.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.</param>
        /// <param name="version">version which shall be used to create the index.</param>
        public static bool ConnectToIndex(DFAdaptorType adaptorType, string adaptorConfig, TdmServerVersion version)
        {
            // The build part is removed before the version is passed, so versions that differ only
            // in build map to the same uint.
            return ConnectToIndex((int)adaptorType, adaptorConfig, version.GetVersionWithoutBuild());
        }

        /// <summary>
        /// Checks if the file index with the passed adaptor and config exists.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.</param>
        /// <returns>Boolean containing the information whether the index exists or not.</returns>
        public static bool DatabaseContainsIndex(DFAdaptorType adaptorType, string adaptorConfig)
        {
            return DatabaseContainsIndex((int)adaptorType, adaptorConfig);
        }


        /// <summary>
        /// Creates an index dump file for the specified index.
        /// </summary>
        /// <param name="adaptorType">adaptortype to be used.</param>
        /// <param name="adaptorConfig">serialized adaptor configuration.</param>
        /// <param name="indexDumpFileName">name of the index dump file.</param>
        public static bool CreateIndexDump(DFAdaptorType adaptorType, string adaptorConfig, string indexDumpFileName)
        {
            return CreateIndexDump((int)adaptorType, adaptorConfig, indexDumpFileName);
        }

        /// <summary>
        /// Restores an passed index dump file for the specified environment id and DB type.
        /// </summary>
        /// <param name="environmentId">environment id of the index to restore</param>
        /// <param name="adaptorType">DB adaptor type if the index to restore</param>
        /// <param name="adaptorConfig">DB config of the index to restore</param>
        /// <param name="indexDumpFileName">file path and name of the index dump file</param>
        /// <param name="backupVersion">version of the backup index</param>
        public static bool RestoreInstance(Guid environmentId, DFAdaptorType adaptorType, string adaptorConfig, string indexDumpFileName, TdmServerVersion backupVersion, bool isMigration)
        {
            // isMigration is forwarded unchanged. backupVersion is reduced the same way as in
            // ConnectToIndex.
            return RestoreInstance(environmentId.ToString(), (int)adaptorType, adaptorConfig, indexDumpFileName, backupVersion.GetVersionWithoutBuild(),
                                    isMigration);
        }

        /// <summary>
        /// Resets the crawler statistics for the environment id.
        /// </summary>
        /// <param name="environmentId">environment id of the environment</param>
        public static bool ResetCrawlerStatistics(Guid environmentId)
        {
            return ResetCrawlerStatistics(environmentId.ToString());
        }

        /// <summary>
        /// Upgrades the index using the specified environment id.
        /// </summary>
        /// <param name="environmentId">environment id of the index to upgrade</param>
        public static bool UpgradeIndex(Guid environmentId)
        {
            return UpgradeIndex(environmentId.ToString());
        }

        /// <summary>
        /// Confirms the backup and finalizes it. Removes old backups from index if we do a migration.
        /// </summary>
        /// <param name="adaptorType">DB adaptor type of the backup</param>
        /// <param name="adaptorConfig">DB config of the backup</param>
        /// <param name="backupTime">Creation time of the index</param>
        /// <param name="isMigration">Whether this backup is part of a migration process</param>
        /// <param name="migrationId">The migration id of the environment id that is being migrated</param>
        public static void ConfirmAndFinalizeBackup(DFAdaptorType adaptorType, string adaptorConfig,
                                                    DateTime backupTime, bool isMigration, Guid migrationId)
        {
            // Converts the DateTime to the native seconds count before the call. DateTime.Kind is
            // handled by TimeConverter, not here.
            var usiTime = NationalInstruments.TDM.Processing.Utils.Utils.TimeConverter.GetUsiTimeSecondsFromDateTime(backupTime);
            // The migration id travels as its "D" string. Guid.Empty becomes the all-zero string.
            ConfirmAndFinalizeBackup((int)adaptorType, adaptorConfig, usiTime, isMigration, migrationId.ToString());
        }

        /// <summary>
        /// Retrieves the migration id of the index. Is written before the start of the migration, and removed on migration finish.
        /// </summary>
        /// <returns>The migration id of the index, or Guid.Empty if none is found.</returns>
        public static Guid GetMigrationId(DFAdaptorType adaptorType, string adaptorConfig)
        {
            // Starts empty, so a null native result falls through to Guid.Empty below.
            string id = string.Empty;

            var intPtr = GetMigrationId((int)adaptorType, adaptorConfig);

            if (IntPtr.Zero != intPtr)
            {
                id = StringCStrW_(intPtr);
                usiStringFree(intPtr);
            }

            // A missing or blank id maps to Guid.Empty, so callers test against Guid.Empty rather
            // than null.
            if (string.IsNullOrWhiteSpace(id))
            {
                id = Guid.Empty.ToString();
            }

            // Guid.Parse throws FormatException for any non-blank text that is not a valid Guid.
            return Guid.Parse(id);
        }

        /// <summary>
        /// Removes the migration id of an index.
        /// </summary>
        public static void RemoveMigrationId(DFAdaptorType adaptorType, string adaptorConfig)
        {
            RemoveMigrationId((int)adaptorType, adaptorConfig);
        }
        #endregion

        #region Upgrade

        /// <summary>
        /// Gets all detected old instances.
        /// </summary>
        /// <returns>Serialized list of old instances</returns>
        public static string GetLegacyInstanceList()
        {
            var list = string.Empty;
            // A null pointer yields an empty list string.
            var functionResult = GetLegacyInstances();
            if (IntPtr.Zero != functionResult)
            {
                list = StringCStrW_(functionResult);
                usiStringFree(functionResult);
            }

            return list;
        }

        /// <summary>
        /// Stops the specified legacy instance.
        /// </summary>
        /// <param name="instanceName">Legacy instance identifier</param>
        /// <param name="crypticName">Name of the cryptix</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <returns>Whether the instance was sucessfully stopped</returns>
        public static bool StopLegacyInstance(string instanceName, string crypticName, TdmServerVersion version)
        {
            return StopLegacyInstance(instanceName, crypticName, version.GetVersionWithoutBuild());
        }

        /// <summary>
        /// Deletes the specified legacy instance.
        /// </summary>
        /// <param name="instanceName">Legacy instance identifier</param>
        /// <param name="crypticName">Name of the cryptix</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <param name="deleteIndex">Whether to delete the old index</param>
        /// <returns>Whether the instance was sucessfully deleted</returns>
        public static bool DeleteLegacyInstance(string instanceName, string crypticName, TdmServerVersion version, bool deleteIndex)
        {
            return DeleteLegacyInstance(instanceName, crypticName, version.GetVersionWithoutBuild(), deleteIndex);
        }

        /// <summary>
        /// Upgrades the index of the specified legacy instance.
        /// </summary>
        /// <param name="crypticName">Name of the cryptix</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <returns>Whether the index was sucessfully upgraded</returns>
        public static bool UpgradeLegacyIndex(string crypticName, TdmServerVersion version)
        {
            return UpgradeLegacyIndex(crypticName, version.GetVersionWithoutBuild());
        }

        /// <summary>
        /// Upgrades a legacy instance.
        /// </summary>
        /// <param name="whitelistedApiKey">API key of a user who is allowed to use policies</param>
        /// <param name="configFilePath">Path and filename of the legacy instance config file</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <param name="environmentId">The new environment id of the upgaded instance</param>
        /// <param name="syncConfig">Whether to sync the config to the new instance config file</param>
        /// <param name="serializedConfig">The serialized configs upgraded context</param>
        /// <returns>Whether the instance was sucessfully upgraded</returns>
        public static bool UpgradeLegacyInstance(string whitelistedApiKey, string configFilePath, TdmServerVersion version, Guid environmentId, bool syncConfig, out string serializedConfig)
        {
            serializedConfig = string.Empty;
            // Starts false, so a native call that never sets the flag reports failure.
            bool success = false;
            var functionResult = UpgradeLegacyInstance(whitelistedApiKey, configFilePath, version.GetVersionWithoutBuild(), environmentId.ToString(), syncConfig, ref success);
            if (IntPtr.Zero != functionResult)
            {
                // The serialized config is captured even when success is false.
                serializedConfig = StringCStrW_(functionResult);
                usiStringFree(functionResult);
            }

            return success;
        }

        /// <summary>
        /// Writes the crawler statistic of a legacy instance to the new index.
        /// </summary>
        /// <param name="configFilePath">Path and file name of the legacy instance config file</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <param name="environmentId">The environment id of the instance to write the statistics to</param>
        public static bool WriteLegacyInstanceStatisticsToIndex(string configFilePath, TdmServerVersion version, Guid environmentId)
        {
            return WriteLegacyInstanceStatisticsToIndex(configFilePath, version.GetVersionWithoutBuild(), environmentId.ToString());
        }
        
        /// <summary>
        /// Determines the error state for the given legacy instance with a bitmask using the LegacyUpgradeWarning enum.
        /// </summary>
        /// <param name="instanceName">Name of the legacy instance to query</param>
        /// <param name="crypticName">Name of the legacy instance to query</param>
        /// <param name="version">Version of the legacy instance to query</param>
        /// <returns> A bitmask which combins the individual legacyupgradewarning enums</returns>
        public static long GetLegacyUpgradeWarnings(string instanceName, string crypticName, TdmServerVersion version)
        {
            // The mask is returned as received. Decoding it into individual LegacyUpgradeWarning
            // flags is left to the caller.
            return GetLegacyUpgradeWarnings(instanceName, crypticName,  version.GetVersionWithoutBuild());
        }

        /// <summary>
        /// Backups the specified legacy instance to a file system.
        /// </summary>
        /// <param name="crypticName">Name of the cryptix</param>
        /// <param name="version">Version of the legacy instance</param>
        /// <param name="backupPath">the path to the backup</param>
        /// <param name="excludeIndex">Whether to exclude the index</param>
        /// <returns>Whether the instance was sucessfully backed up</returns>
        public static bool BackupLegacyInstance(string crypticName, TdmServerVersion version, string backupPath, bool excludeIndex)
        {
            return BackupLegacyInstance(crypticName, version.GetVersionWithoutBuild(), backupPath, excludeIndex);
        }

        #endregion

        #region TOSU
        /// <summary>
        /// Registers a usi store with the given type, a certain name, and an associated parameter.
        /// </summary>
        /// <param name="storeType">The type of store to be register.</param>
        /// <param name="name">The name of the store.</param>
        /// <param name="parameter">The parameter / association of the store.</param>       
        /// <returns>Bool indicating success or failure.</returns>
        public static bool RegisterInstance(string storeType, string name, string parameter)
        {
            // The three strings are passed through unchanged. A null argument is marshaled as a
            // null pointer.
            return RegisterUsiStore(storeType, name, parameter);
        }

        /// <summary>
        /// Unregisters a usi store with the given type, a certain name, and an associated parameter.
        /// </summary>
        /// <param name="storeType">The type of store of the instance.</param>
        /// <param name="name">The name of the instance.</param>
        /// <param name="parameter">The parameter / association of the instance.</param>
        /// <returns>Bool indicating success or failure.</returns>
        public static bool UnregisterInstance(string storeType, string name, string parameter)
        {
            return UnregisterUsiStore(storeType, name, parameter);
        }
         #endregion
    }
}
