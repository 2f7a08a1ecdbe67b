/*
 * Runs the static DataFinderHelperDll wrapper end to end. It covers the index lifecycle for a
 * MySQL and a SQL Server adaptor configuration, dumping and restoring an index with its migration
 * id, reading backup information, and upgrading a legacy instance. It also covers registering
 * stores, importing a folder ACL and applying a model hierarchy. Before each test the constructor
 * writes the helper library's folder into the 64-bit LocalMachine registry. One test instead runs
 * in a separate AppDomain that deletes that key before the helper is first touched. File inputs
 * and dumps are written under _folder.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NationalInstruments.TDM.DataFinder.SharedObjects.Config;
using NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects;
using NationalInstruments.TDM.DataFinder.SharedObjects.Utils;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using Xunit;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    public class DataFinderHelperDllTests : TempFolderTests
    {
        /// <summary>
        /// One shared version value for connecting, restoring and upgrading, so every call passes
        /// the same server version.
        /// </summary>
        private static readonly TdmServerVersion Version = new TdmServerVersion("20.1.0");

        /// <summary>
        /// Points binDir at the library's folder, as the server's installer would.
        /// </summary>
        public DataFinderHelperDllTests()
        {
            // The Registry64 view is opened explicitly so the value lands in the 64-bit hive even
            // when the test host runs as a 32-bit process. CreateSubKey also opens an existing
            // key, so constructing the class again just overwrites the value. Writing under
            // LocalMachine normally needs administrative rights.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = baseKey.CreateSubKey(Constants.DataFinderServerEditionRegistrySection))
            {
                // The stored directory is the one holding the assembly that defines
                // DataFinderHelperDll, which is where the test build placed it.
                key.SetValue(Constants.DataFinderServerEditionBinDir, Path.GetDirectoryName(typeof(DataFinderHelperDll).Assembly.Location));
            }
        }

        /// <summary>
        /// Builds the legacy configuration text for a MySQL adaptor from a fresh random name ("N"
        /// format: 32 hex digits, no hyphens). Each call therefore yields a configuration distinct
        /// from earlier ones, and tests do not share an index.
        /// </summary>
        private static string MySqlStream()
        {
            var adaptor = new DFAdaptor();
            adaptor.SetAdaptorMySql(Guid.NewGuid().ToString("N"));
            return adaptor.GetLegacyAdaptorConfigurationStream(Guid.Empty);
        }

        /// <summary>
        /// Runs in a fresh AppDomain, so that the helper's static constructor runs on a machine
        /// without the server's registry key.
        /// </summary>
        [Fact]
        public void WithoutTheRegistryKeyTheHelperIsLoadedByTheNormalSearch()
        {
            // A static constructor runs at most once per AppDomain, and in the test's own domain
            // it may already have run with the key present. The new domain copies the current
            // setup information so it resolves the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("without registry key", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback is static, so no test instance has to cross the domain boundary.
                domain.DoCallBack(UseTheHelperWithoutTheRegistryKey);
            }
            finally
            {
                // Unloading in finally discards the domain even when the assertion inside throws;
                // that exception still propagates out of DoCallBack and fails the test.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The registry is machine-wide, so this deletion is not confined to the new domain. It
        /// lasts until the next test's constructor writes the key again.
        /// </summary>
        private static void UseTheHelperWithoutTheRegistryKey()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The false argument means no exception if the key tree is already absent.
                // Deleting it before the first call into the helper makes the static constructor
                // run without the key.
                baseKey.DeleteSubKeyTree(Constants.DataFinderServerEditionRegistrySection, false);
            }
            // An empty legacy instance list shows the helper still loaded and answered without the
            // registry key.
            Assert.Equal(string.Empty, DataFinderHelperDll.GetLegacyInstanceList());
        }

        [Fact]
        public void IndexesAreCreatedUsedAndDeleted()
        {
            var sqlServer = new DFAdaptor();
            sqlServer.SetAdaptorSqlServer("db01", "plant", true, null, null);
            // Each tuple pairs an adaptor type with the configuration text for it, so the loop
            // runs the identical lifecycle against both back ends.
            var adaptors = new[]
            {
                Tuple.Create(DFAdaptorType.MySql, MySqlStream()),
                Tuple.Create(DFAdaptorType.SqlServer, sqlServer.GetLegacyAdaptorConfigurationStream(Guid.NewGuid()))
            };

            foreach (var adaptor in adaptors)
            {
                // The order of these steps is the point of the test. The index is absent at first
                // and can be created once; a second create reports false. It is then present,
                // connectable and resettable, and can be deleted once; a second delete reports
                // false. After that it can no longer be connected to.
                Assert.False(DataFinderHelperDll.DatabaseContainsIndex(adaptor.Item1, adaptor.Item2));
                Assert.True(DataFinderHelperDll.CreateIndex(adaptor.Item1, adaptor.Item2));
                Assert.False(DataFinderHelperDll.CreateIndex(adaptor.Item1, adaptor.Item2));
                Assert.True(DataFinderHelperDll.DatabaseContainsIndex(adaptor.Item1, adaptor.Item2));
                Assert.True(DataFinderHelperDll.ConnectToIndex(adaptor.Item1, adaptor.Item2, Version));
                Assert.True(DataFinderHelperDll.ResetIndex(adaptor.Item1, adaptor.Item2));
                Assert.True(DataFinderHelperDll.DatabaseSupportsDeferredDeletion(adaptor.Item1, adaptor.Item2));
                Assert.True(DataFinderHelperDll.DeleteIndex(adaptor.Item1, adaptor.Item2));
                Assert.False(DataFinderHelperDll.DeleteIndex(adaptor.Item1, adaptor.Item2));
                Assert.False(DataFinderHelperDll.ConnectToIndex(adaptor.Item1, adaptor.Item2, Version));
            }
            // Pairing the MySQL configuration with the SqlServer type is expected to report no
            // index.
            Assert.False(DataFinderHelperDll.DatabaseContainsIndex(DFAdaptorType.SqlServer, adaptors[0].Item2));

            // The environment-level calls take only an id. A fresh id, matching nothing created
            // above, is still expected to give true, while OptimizeIndex returns nothing to check.
            var environmentId = Guid.NewGuid();
            DataFinderHelperDll.OptimizeIndex(environmentId);
            Assert.True(DataFinderHelperDll.RecreateQuickSearch(environmentId));
            Assert.True(DataFinderHelperDll.ResetCrawlerStatistics(environmentId));
            Assert.True(DataFinderHelperDll.UpgradeIndex(environmentId));
        }

        [Fact]
        public void BackupRestoresTheIndexAndTracksTheMigration()
        {
            string config = MySqlStream();
            string dump = Path.Combine(_folder, "index.dump");
            // Dumping fails while no index exists. So the index is created, dumped, then deleted,
            // which leaves the dump file as the only copy to restore from.
            Assert.False(DataFinderHelperDll.CreateIndexDump(DFAdaptorType.MySql, config, dump));
            DataFinderHelperDll.CreateIndex(DFAdaptorType.MySql, config);
            Assert.True(DataFinderHelperDll.CreateIndexDump(DFAdaptorType.MySql, config, dump));
            DataFinderHelperDll.DeleteIndex(DFAdaptorType.MySql, config);

            // A dump path that does not exist makes RestoreInstance return false. The real dump
            // restores the index under the same configuration, which the next assertion confirms.
            Assert.False(DataFinderHelperDll.RestoreInstance(Guid.NewGuid(), DFAdaptorType.MySql, config, dump + ".missing", Version, false));
            Assert.True(DataFinderHelperDll.RestoreInstance(Guid.NewGuid(), DFAdaptorType.MySql, config, dump, Version, true));
            Assert.True(DataFinderHelperDll.DatabaseContainsIndex(DFAdaptorType.MySql, config));

            // The migration id starts as Guid.Empty. ConfirmAndFinalizeBackup with true stores the
            // given id, and RemoveMigrationId sets it back to Guid.Empty.
            Assert.Equal(Guid.Empty, DataFinderHelperDll.GetMigrationId(DFAdaptorType.MySql, config));
            var migrationId = Guid.NewGuid();
            DataFinderHelperDll.ConfirmAndFinalizeBackup(DFAdaptorType.MySql, config, DateTime.Now, true, migrationId);
            Assert.Equal(migrationId, DataFinderHelperDll.GetMigrationId(DFAdaptorType.MySql, config));
            DataFinderHelperDll.RemoveMigrationId(DFAdaptorType.MySql, config);
            Assert.Equal(Guid.Empty, DataFinderHelperDll.GetMigrationId(DFAdaptorType.MySql, config));

            // The server name mixes a non-ASCII letter and a symbol to check that the text
            // survives writing to a file, reading it through the helper and parsing the returned
            // JSON.
            var backup = new DFBackupInfoInternal { ServerName = "Prüfstand ✓", VersionString = "20.1.0", Adaptor = new Processing.Common.Configuration.MySqlConnectionInfo() };
            Assert.Equal(0, DataFinderHelperDll.GetBackupInformation(WriteFile(backup.ToJson()), out string backupInfo));
            Assert.Equal("Prüfstand ✓", DFBackupInfoInternal.NewFromJson(backupInfo).ServerName);
            // GetBackupInformation reports success as 0. A missing file gives a nonzero result and
            // an empty output string rather than null.
            Assert.NotEqual(0, DataFinderHelperDll.GetBackupInformation(dump + ".missing", out backupInfo));
            Assert.Equal(string.Empty, backupInfo);
        }

        [Fact]
        public void LegacyUpgradeReturnsTheLegacyConfiguration()
        {
            // The upgrade is expected to hand back the legacy file's text unchanged. A missing
            // file gives false and an empty string, and neither call adds anything to the legacy
            // instance list.
            string legacy = WriteFile("<database>plant</database>");

            Assert.True(DataFinderHelperDll.UpgradeLegacyInstance("key", legacy, Version, Guid.NewGuid(), true, out string upgraded));
            Assert.Equal("<database>plant</database>", upgraded);
            Assert.False(DataFinderHelperDll.UpgradeLegacyInstance("key", legacy + ".missing", Version, Guid.NewGuid(), true, out upgraded));
            Assert.Equal(string.Empty, upgraded);
            Assert.Equal(string.Empty, DataFinderHelperDll.GetLegacyInstanceList());
        }

        [Fact]
        public void StoresAclAndHierarchyComeFromTheHelper()
        {
            // A unique name keeps registration independent of earlier runs. Registering twice and
            // unregistering twice show that the second call of each pair is refused.
            string name = "store_" + Guid.NewGuid().ToString("N");
            Assert.True(DataFinderHelperDll.RegisterInstance(Constants.DataFinderPluginType, name, "/data"));
            Assert.False(DataFinderHelperDll.RegisterInstance(Constants.DataFinderPluginType, name, "/data"));
            // The registered plugin list is newline-separated, so splitting on '\n' gives one name
            // per entry.
            Assert.Contains(name, DataFinderHelperDll.GetRegisteredDataPluginList().Split('\n'));
            Assert.True(DataFinderHelperDll.UnregisterInstance(Constants.DataFinderPluginType, name, "/data"));
            Assert.False(DataFinderHelperDll.UnregisterInstance(Constants.DataFinderPluginType, name, "/data"));
            Assert.DoesNotContain(name, DataFinderHelperDll.GetRegisteredDataPluginList().Split('\n'));

            // The ACL of a folder the test created is expected to read as the current user
            // followed by ":rwb". A missing folder gives false and an empty string.
            Assert.True(DataFinderHelperDll.ImportAclFromFileSystem(_folder, out string acl));
            Assert.Equal(Environment.UserName + ":rwb", acl);
            Assert.False(DataFinderHelperDll.ImportAclFromFileSystem(Path.Combine(_folder, "missing"), out acl));
            Assert.Equal(string.Empty, acl);

            // The hierarchy file lists properties separated by semicolons; the helper returns 0
            // and echoes the same list back.
            Assert.Equal(0, DataFinderHelperDll.ApplyNewUserDefinedModelHierarchy(WriteFile("Test.Name;Channel.Unit"), out string properties));
            Assert.Equal("Test.Name;Channel.Unit", properties);
        }
    }
}
