/*
 * Unit tests, run with xUnit, that check the DataFinder configuration classes by round trip: each
 * test builds a configuration or adaptor in memory, passes it through JSON text, a file, a legacy
 * configuration stream or a connection info object, and asserts what comes back. File cases use
 * the folder and WriteFile helper inherited from TempFolderTests, and WriteFile's result is passed
 * on as a path. Other tests cover hierarchy model selection, schedule start times in Usi seconds,
 * next scheduled times, and the service name and routing key built from an environment id.
 */
using System;
using System.IO;
using NationalInstruments.TDM.DataFinder.SharedObjects.Config;
using NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects;
using NationalInstruments.TDM.DataFinder.SharedObjects.Utils;
using NationalInstruments.TDM.Processing.Common.Configuration;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using Xunit;
using CommonConstants = NationalInstruments.TDM.Processing.Common.Configuration.Constants;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    public class ConfigTests : TempFolderTests
    {
        [Fact]
        public void SearchEngineConfigurationComesBackFromItsFile()
        {
            var config = new ConfigDFSE { InstanceName = "Plant data" };
            config.SearchAreas.Add(new DFSearchArea { Alias = "Tests", Path = "/data/tests" });
            config.Adaptor.SetAdaptorSqlServer("db01", "plant", false, "indexer", "secret");

            // Assert.IsType demands the exact class, so the file reader must pick ConfigDFSE from
            // the instance type stored in the JSON, not just some ConfigBase.
            var loaded = Assert.IsType<ConfigDFSE>(ConfigBase.NewFromJsonFile(WriteFile(config.ToJson())));

            Assert.Equal(config.EnvironmentId, loaded.EnvironmentId);
            Assert.Equal("Plant data", loaded.InstanceName);
            // A new configuration is expected to carry major version 20 without anyone setting it.
            Assert.Equal(20u, loaded.VersionMajor);
            Assert.Equal("/data/tests", Assert.Single(loaded.SearchAreas).Path);
            Assert.Equal(DFAdaptorType.SqlServer, loaded.Adaptor.AdaptorType);
            // Only the settings object of the chosen adaptor type is filled; the other stays null
            // after loading.
            Assert.Null(loaded.Adaptor.AdaptorMySql);
            Assert.Equal("db01", loaded.Adaptor.AdaptorSqlServer.Server);
            Assert.Equal("secret", loaded.Adaptor.AdaptorSqlServer.Password);
        }

        [Fact]
        public void OtherInstanceTypesComeBackAsTheirClassesAndBadInputFails()
        {
            var dpp = new ConfigDPP();
            dpp.RawDataAreas.Add(new DPPRawDataArea { RawDataPath = "/raw" });
            var loadedDpp = Assert.IsType<ConfigDPP>(ConfigBase.NewFromJson(dpp.ToJson()));
            Assert.Equal("/raw", Assert.Single(loadedDpp.RawDataAreas).RawDataPath);
            // 120000 ms, two minutes, is the default indexer file timeout, and it must survive
            // serialization.
            Assert.Equal(120000, loadedDpp.Indexer.FileTimeoutInMilliseconds);

            var fed = new ConfigFED();
            fed.FederationServer.CorbaString = "corbaname::host#fed";
            var loadedFed = Assert.IsType<ConfigFED>(ConfigBase.NewFromJsonFile(WriteFile(fed.ToJson())));
            Assert.Equal("corbaname::host#fed", loadedFed.FederationServer.CorbaString);

            // A blank path, a missing file and empty JSON each must fail as ArgumentException
            // before any parsing.
            Assert.Throws<ArgumentException>(() => ConfigBase.NewFromJsonFile(" "));
            Assert.Throws<ArgumentException>(() => ConfigBase.NewFromJsonFile(Path.Combine(_folder, "missing.json")));
            Assert.Throws<ArgumentException>(() => ConfigBase.NewFromJson(""));
            var dataService = new ConfigDFSE { InstanceType = TDMServerInstanceType.DataService };
            // Assert.Throws matches the exact type, so a DataService configuration must fail with
            // a plain Exception, not a subclass.
            Assert.Throws<Exception>(() => ConfigBase.NewFromJsonFile(WriteFile(dataService.ToJson())));
        }

        [Fact]
        public void SqlServerAdaptorGoesThroughItsLegacyStream()
        {
            var environmentId = Guid.NewGuid();
            var adaptor = new DFAdaptor();
            adaptor.SetAdaptorSqlServer("db01", "plant", false, "indexer", "p<w>d&1");
            adaptor.AdaptorSqlServer.Encryption = true;

            string stream = adaptor.GetLegacyAdaptorConfigurationStream(environmentId);
            // The stream names the instance by the environment id in "N" format, 32 hex digits
            // without hyphens.
            Assert.Contains("<uniqueInstanceName>" + environmentId.ToString("N") + "</uniqueInstanceName>", stream);
            Assert.Contains("<authentication>sql</authentication>", stream);
            // The password holds markup characters; it must not appear raw in the stream, yet the
            // reader below restores it exactly.
            Assert.DoesNotContain("p<w>d&1", stream);

            var loaded = new DFAdaptor();
            loaded.InitFromLegacyAdaptorConfigurationStream(DFAdaptorType.SqlServer, stream);
            Assert.Equal(DFAdaptorType.SqlServer, loaded.AdaptorType);
            Assert.Null(loaded.AdaptorMySql);
            Assert.Equal("db01", loaded.AdaptorSqlServer.Server);
            Assert.Equal("plant", loaded.AdaptorSqlServer.Database);
            Assert.Equal("indexer", loaded.AdaptorSqlServer.Username);
            Assert.Equal("p<w>d&1", loaded.AdaptorSqlServer.Password);
            Assert.False(loaded.AdaptorSqlServer.IsWindowsAuthentication);
            Assert.True(loaded.AdaptorSqlServer.Encryption);
        }

        [Fact]
        public void WindowsAuthenticationDropsTheCredentials()
        {
            var adaptor = new DFAdaptor();
            adaptor.SetAdaptorSqlServer("db01", "plant", true, "indexer", "secret");
            // Choosing Windows authentication blanks the user name at once, even though one was
            // passed.
            Assert.Equal(string.Empty, adaptor.AdaptorSqlServer.Username);

            string stream = adaptor.GetLegacyAdaptorConfigurationStream(Guid.Empty);
            Assert.DoesNotContain("<username>", stream);

            var loaded = new DFAdaptor();
            // The appended username tag must be ignored because the stream says Windows
            // authentication; credentials are only read for SQL authentication.
            loaded.InitFromLegacyAdaptorConfigurationStream(DFAdaptorType.SqlServer, stream + "<username>x</username>");
            Assert.True(loaded.AdaptorSqlServer.IsWindowsAuthentication);
            Assert.Equal(string.Empty, loaded.AdaptorSqlServer.Username);

            var info = new SqlServerConnectionInfo { Server = "db01", Username = "u", Password = "p", IsWindowsAuthentication = true };
            loaded.InitFromSqlConnectionInfo(info);
            // Loading from a connection info with Windows authentication drops its password too,
            // and the rebuilt connection string asks for integrated security.
            Assert.Equal(string.Empty, loaded.AdaptorSqlServer.Password);
            Assert.Contains("Integrated Security=True", loaded.ToSqlConnectionInfo().GetConnectionString());
        }

        [Fact]
        public void MySqlAdaptorGoesThroughItsLegacyStreamAndConnectionInfo()
        {
            var adaptor = new DFAdaptor();
            adaptor.SetAdaptorMySql("plant");
            // SetAdaptorMySql takes only the database name; user, password and pipe come from the
            // shared default constants.
            Assert.Equal(CommonConstants.TDMServerDatabaseUserId, adaptor.AdaptorMySql.UserId);

            string stream = adaptor.GetLegacyAdaptorConfigurationStream(Guid.NewGuid());
            Assert.Contains("<database>plant</database>", stream);
            // The default password must not sit as plain text between tags; the reader below must
            // still recover it.
            Assert.DoesNotContain(">" + CommonConstants.TDMServerDatabasePassword + "<", stream);

            var loaded = new DFAdaptor();
            loaded.InitFromLegacyAdaptorConfigurationStream(DFAdaptorType.MySql, stream);
            Assert.Equal("plant", loaded.AdaptorMySql.Database);
            Assert.Equal(CommonConstants.TDMServerDatabasePassword, loaded.AdaptorMySql.Password);
            Assert.Equal(CommonConstants.TDMServerDatabasePipeName, loaded.AdaptorMySql.PipeName);

            var info = Assert.IsType<MySqlConnectionInfo>(loaded.ToSqlConnectionInfo());
            var again = new DFAdaptor();
            again.SetAdaptorSqlServer("db01", "other", true, null, null);
            // Loading MySQL info into an adaptor that held SQL Server settings switches its type
            // and clears the SQL Server part, so the connection string is the same after the round
            // trip.
            again.InitFromSqlConnectionInfo(info);
            Assert.Equal(DFAdaptorType.MySql, again.AdaptorType);
            Assert.Null(again.AdaptorSqlServer);
            Assert.Equal(info.GetConnectionString(), again.ToSqlConnectionInfo().GetConnectionString());
        }

        [Fact]
        public void HierarchyModelsPickTheActiveOne()
        {
            var server = new DFHierarchyServer();
            // With no models at all, the active model still reports the year model type while the
            // list stays empty.
            Assert.Equal(DFHierarchyType.Default_YearModel, server.GetActiveHierarchyModel().Type);
            Assert.Empty(server.HierarchyModels);

            server.InitializeDefaultHierarchyModels();
            Assert.Null(server.GetUserDefinedHierarchyModelIfExists());
            // A blank name falls back to the file name without extension, "plant", from which the
            // .asamconfig and .dfh names are derived.
            var userDefined = DFHierarchyServer.HierarchyModel.GetUserDefinedHierarchy("/models/plant.xml", " ");
            Assert.Equal("plant", userDefined.Name);
            Assert.Equal("plant.asamconfig", userDefined.Filename);
            Assert.Equal("plant.dfh", userDefined.HierarchyFilename);
            Assert.Equal("plant.treeview", Path.ChangeExtension(userDefined.HierarchyFilename, Config.Constants.TreeViewFileExtension));
            Assert.False(userDefined.Protected);
            server.HierarchyModels.Add(userDefined);

            server.SetHierarchyModelActive(DFHierarchyType.UserDefined);
            Assert.Same(userDefined, server.GetActiveHierarchyModel());

            // The first model after initialization is the default one; updating it leaves its file
            // name "defaultmodel.asamconfig" unchanged, and only a user-defined model takes the
            // new values.
            server.HierarchyModels[0].UpdateUserDefinedHierarchy("/models/other.xml", "Other");
            Assert.Equal("defaultmodel.asamconfig", server.HierarchyModels[0].Filename);
            userDefined.UpdateUserDefinedHierarchy("/models/other.xml", "Other");
            Assert.Equal("Other", server.GetUserDefinedHierarchyModelIfExists().Name);
        }

        [Fact]
        public void SchedulesKeepTheirStartTimeThroughUsiTime()
        {
            var backup = new DFBackupSchedule();
            var start = backup.StartTime;
            backup.SetStartTimeFromUsiTime(backup.GetUsiTimeSecondsFromStartTime());
            Assert.Equal(start, backup.StartTime);
            // The default backup start falls on a Saturday.
            Assert.Equal(DayOfWeek.Saturday, start.DayOfWeek);

            var optimization = new DFIndexOptimizationSchedule { StartTime = DateTime.Now.AddDays(-3) };
            var local = optimization.StartTime;
            optimization.SetStartTimeFromUsiTime(optimization.GetUsiTimeSecondsFromStartTime());
            // Usi time holds whole seconds and comes back as UTC, so the local start is compared
            // with its UTC form, both cut to whole seconds.
            Assert.Equal(local.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond, optimization.StartTime.Ticks / TimeSpan.TicksPerSecond);
        }

        [Fact]
        public void NextScheduledTimesFollowTheInterval()
        {
            var statistics = new DFStatisticInfoInternal();
            var past = DateTime.Now.AddDays(-70);
            statistics.ComputeNextScheduledBackupTime(past, 8, "/backups/1");
            // The start was 70 days ago and the expected next backup lies 112 days after it, so 42
            // days ahead of now.
            Assert.Equal(past.AddDays(112), statistics.NextScheduledBackupTime);
            Assert.Equal("/backups/1", statistics.LastBackupFolder);

            var future = DateTime.Now.AddDays(100);
            statistics.ComputeNextScheduledOptimizationTime(future, 1);
            // A start still in the future is kept as it is.
            Assert.Equal(future, statistics.NextScheduledOptimizationTime);

            // A zero interval with a start in the past is expected to throw DivideByZeroException.
            Assert.Throws<DivideByZeroException>(() => statistics.ComputeNextScheduledOptimizationTime(past, 0));
        }

        [Fact]
        public void ServiceNameAndRoutingKeyNameTheEnvironment()
        {
            var id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            // The service name is a fixed prefix plus the id in hyphenated "D" format; the routing
            // key puts the given prefix and a dot before that name.
            Assert.Equal("TDM_DataFinderInstanceService_0f8fad5b-d9cb-469f-a165-70867728950e", DataFinderInstanceServiceHelper.GetServiceName(id));
            Assert.Equal("tdm.TDM_DataFinderInstanceService_0f8fad5b-d9cb-469f-a165-70867728950e", DataFinderInstanceServiceHelper.GetRoutingKey("tdm", id));
        }
    }
}
