/*
 * Round-trips the internal instance, instance-list, backup, web-client and statistics objects
 * through their ToJson and NewFromJson methods. The checks confirm that adaptor settings come back
 * as the same concrete connection-info type. They also check what a loaded instance derives: a
 * DFInstanceInfo with database type, name and connection string, the legacy adaptor stream, and
 * the parsed version. One backup case edits the JSON to an unknown connection type and expects
 * loading to throw.
 */
using System;
using NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects;
using NationalInstruments.TDM.Processing.Common.Configuration;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using Xunit;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    public class InstanceInfoTests
    {
        /// <summary>
        /// Fixed settings plus a new environment id let tests compare loaded fields with known
        /// values while the legacy stream's instance name stays unique.
        /// </summary>
        private static DFInstanceInfoInternal SqlServerInstance()
        {
            return new DFInstanceInfoInternal
            {
                EnvironmentId = Guid.NewGuid(),
                InstanceType = TDMServerInstanceType.DataFiner_SearchEngine,
                Name = "Plant",
                VersionMajor = 20,
                VersionMinor = 1,
                VersionUpdate = 3,
                IndexesFIS = true,
                AdaptorSettings = new SqlServerConnectionInfo
                {
                    Server = "db01",
                    Database = "plant",
                    Username = "indexer",
                    Password = "secret",
                    IsWindowsAuthentication = false
                }
            };
        }

        [Fact]
        public void SqlServerInstanceKeepsItsSettingsThroughJson()
        {
            var instance = SqlServerInstance();

            var loaded = DFInstanceInfoInternal.NewFromJson(instance.ToJson());

            // AdaptorSettings holds a base type, so Assert.IsType checks that the exact runtime
            // type survived serialisation, not just the field values.
            var settings = Assert.IsType<SqlServerConnectionInfo>(loaded.AdaptorSettings);
            Assert.Equal("db01", settings.Server);
            Assert.Equal("indexer", settings.Username);
            Assert.False(settings.IsWindowsAuthentication);

            // The derived info takes its DbType from the settings type and its connection string
            // from the same settings' GetConnectionString.
            var info = loaded.ToDFInstanceInfo();
            Assert.Equal(DatabaseType.SqlServer, info.DbType);
            Assert.Equal("plant", info.DatabaseName);
            Assert.Equal(settings.GetConnectionString(), info.ConnectionString);
            Assert.Contains("db01", info.ConnectionString);
            Assert.True(info.IndexesFis);

            Assert.Equal(DFAdaptorType.SqlServer, loaded.GetLegacyAdaptorConfigurationStream(out string stream));
            // The legacy stream names the instance by the environment id in "N" form, 32 hex
            // digits without hyphens.
            Assert.Contains("<uniqueInstanceName>" + instance.EnvironmentId.ToString("N") + "</uniqueInstanceName>", stream);
            Assert.Contains("<server>db01</server>", stream);

            // Versions are compared without the build part. VersionMajor 20, Minor 1 and Update 3
            // become 20.1.3, and an update of 0 does not compare equal.
            Assert.Equal(new TdmServerVersion("20.1.3").GetVersionWithoutBuild(), loaded.GetVersion().GetVersionWithoutBuild());
            Assert.NotEqual(new TdmServerVersion("20.1.0").GetVersionWithoutBuild(), loaded.GetVersion().GetVersionWithoutBuild());
        }

        [Fact]
        public void MySqlInstanceKeepsItsSettingsThroughJson()
        {
            // Only the adaptor settings are set; every other field keeps its default and must
            // still serialise and load.
            var instance = new DFInstanceInfoInternal
            {
                AdaptorSettings = new MySqlConnectionInfo { Database = "plant", UserId = "u", Password = "p", PipeName = "pipe" }
            };

            var loaded = DFInstanceInfoInternal.NewFromJson(instance.ToJson());

            var settings = Assert.IsType<MySqlConnectionInfo>(loaded.AdaptorSettings);
            Assert.Equal("pipe", settings.PipeName);
            Assert.Equal(DatabaseType.MySql, loaded.ToDFInstanceInfo().DbType);
            Assert.Equal(DFAdaptorType.MySql, loaded.GetLegacyAdaptorConfigurationStream(out string stream));
            Assert.Contains("<database>plant</database>", stream);
        }

        [Fact]
        public void InstanceListKeepsEachItemsSettingsType()
        {
            var list = new DFInstanceInfoInternalList();
            list.Items.Add(SqlServerInstance());
            // This item sets no adaptor settings, yet the test expects MySqlConnectionInfo after
            // loading, while the first item keeps its SQL Server type.
            list.Items.Add(new DFInstanceInfoInternal { Name = "Local" });

            var loaded = DFInstanceInfoInternalList.NewFromJson(list.ToJson());

            Assert.Equal(2, loaded.Items.Count);
            Assert.Equal("db01", Assert.IsType<SqlServerConnectionInfo>(loaded.Items[0].AdaptorSettings).Server);
            Assert.IsType<MySqlConnectionInfo>(loaded.Items[1].AdaptorSettings);
            Assert.Equal("Local", loaded.Items[1].Name);
        }

        [Fact]
        public void BackupInfoKeepsItsAdaptorAndParsesItsVersion()
        {
            // VersionString has four parts; GetVersion parses it, and the build part is dropped
            // before comparing with 20.1.3.0. BackupTime is UTC and must keep its Kind, not only
            // its ticks.
            var backup = new DFBackupInfoInternal
            {
                ServerName = "srv",
                VersionString = "20.1.3.45",
                Adaptor = new SqlServerConnectionInfo { Server = "db01", Database = "plant" },
                BackupTime = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc),
                IsMigration = true,
                MigrationId = Guid.NewGuid()
            };

            var loaded = DFBackupInfoInternal.NewFromJson(backup.ToJson());

            Assert.Equal("db01", Assert.IsType<SqlServerConnectionInfo>(loaded.Adaptor).Server);
            Assert.Equal(backup.MigrationId, loaded.MigrationId);
            Assert.Equal(backup.BackupTime, loaded.BackupTime);
            Assert.Equal(DateTimeKind.Utc, loaded.BackupTime.Kind);
            Assert.Equal(new TdmServerVersion(20, 1, 3, 0).GetVersionWithoutBuild(), loaded.GetVersion().GetVersionWithoutBuild());

            // The edit relies on the serialised text containing "ConnectionType": 1 for this
            // adaptor. The NotEqual check proves the replacement happened; otherwise the throw
            // check below would prove nothing.
            string unknown = backup.ToJson().Replace("\"ConnectionType\": 1", "\"ConnectionType\": 7");
            Assert.NotEqual(backup.ToJson(), unknown);
            // ToString includes inner exceptions, so the message is found even if the deserialiser
            // wraps the original error.
            var error = Assert.ThrowsAny<Exception>(() => DFBackupInfoInternal.NewFromJson(unknown));
            Assert.Contains("Unknown type.", error.ToString());
        }

        [Fact]
        public void WebClientListKeepsStatusAndFlags()
        {
            var list = new DFInstanceInfoWebClientList();
            // Only the name, status and one flag are set; IndexesFIS is expected to stay false
            // through the round trip.
            list.Items.Add(new DFInstanceInfoWebClient { Name = "Plant", Status = ServerStatus.Paused, IndexesSearchAreas = true });

            var item = Assert.Single(DFInstanceInfoWebClientList.NewFromJson(list.ToJson()).Items);

            Assert.Equal("Plant", item.Name);
            Assert.Equal(ServerStatus.Paused, item.Status);
            Assert.True(item.IndexesSearchAreas);
            Assert.False(item.IndexesFIS);
        }

        [Fact]
        public void StatisticsKeepTheirComputedTimesThroughJson()
        {
            var statistics = new DFStatisticInfoInternal { TotalSearchAreasCount = 3 };
            // The times are computed from a base a day in the past and one three days ahead in
            // UTC. The test only checks that the computed values survive JSON and that the
            // optimisation time comes back as Local although its input was UTC. It also checks
            // that LastBackupTime stays at DateTime.MinValue while LastBackupFolder keeps the
            // passed folder.
            statistics.ComputeNextScheduledBackupTime(DateTime.Now.AddDays(-1), 2, "/backups");
            statistics.ComputeNextScheduledOptimizationTime(DateTime.UtcNow.AddDays(3), 1);

            var loaded = DFStatisticInfoInternal.NewFromJson(statistics.ToJson());

            Assert.Equal(statistics.NextScheduledBackupTime, loaded.NextScheduledBackupTime);
            Assert.Equal(statistics.NextScheduledOptimizationTime, loaded.NextScheduledOptimizationTime);
            Assert.Equal(DateTimeKind.Local, loaded.NextScheduledOptimizationTime.Kind);
            Assert.Equal("/backups", loaded.LastBackupFolder);
            Assert.Equal(DateTime.MinValue, loaded.LastBackupTime);
        }
    }
}
