/*
 * Tests the pre-processing package from end to end. A package is built as a zip of a
 * PreProcessorConfig folder, the files it names and a package.md5 checksum. PreProcessorPackage
 * opens it into a temporary folder, which dispose removes. InitializePreProcessingChain then lays
 * out job folders under the destination's processing path, and CreateJobRef builds job references
 * from the configuration and the files copied there. Static job arguments come from the
 * configuration; AddDynamicArgumentsToJob and AddDynamicArgumentsToBatch add per-file ones. Broken
 * packages must fail and leave neither the chain nor the temporary folder behind.
 */
using System;
using System.IO;
using System.IO.Compression;
using NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using NationalInstruments.TDM.Processing.Utils.Exceptions;
using NationalInstruments.TDM.Processing.Utils.Utils;
using Xunit;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    public class PreProcessorTests : TempFolderTests
    {
        /// <summary>
        /// Rebuilt from _folder on every access. ProcessingPath is the subfolder of it that the
        /// chain is written into.
        /// </summary>
        private string Destination
        {
            get { return Path.Combine(_folder, "destination"); }
        }

        private string ProcessingPath
        {
            get { return Path.Combine(Destination, Constants.ProcessingDir); }
        }

        /// <summary>
        /// Makes a package as its author would: the configuration, its files and package.md5, zipped.
        /// </summary>
        private string MakePackage(Action<PreProcessorConfig> configure, params string[] files)
        {
            string source = Path.Combine(_folder, "source");
            // NewFromScratch already creates and saves the configuration folder. configure edits
            // it, and SaveToFile writes the edited version back before the named files are added.
            var config = PreProcessorConfig.NewFromScratch(_folder, "source");
            configure(config);
            ConfigBase.SaveToFile(config, source);
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(source, file), "content of " + file);
            }
            // The checksum is written last because it hashes the folder as it stands; a file added
            // afterwards would not be covered. The same key string is passed on every call.
            File.WriteAllText(Path.Combine(source, "package.md5"), Md5Util.GetMd5HashOfFolder(source, "PACKAGE_HASH_KEY_PLACEHOLDER"));

            // Each package gets a random name in a separate folder, so one test can hold several
            // packages and the zip is never written inside the folder being zipped.
            string package = Path.Combine(_folder, "packages", Guid.NewGuid().ToString("N") + ".pak");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            ZipFile.CreateFromDirectory(source, package);
            // Removing the source folder lets the next MakePackage call start again from an empty
            // "source" folder.
            Directory.Delete(source, true);
            return package;
        }

        private string MakeFullPackage()
        {
            // Enables name mapping, statistics with a bool and a double argument, V&V and a CSV
            // export, and ships the two files these options name. Value mapping and unit
            // conversion stay off.
            return MakePackage(config =>
            {
                config.NameMappingEnable = true;
                config.NameMappingConfigFileName = "names.ini";
                config.Statistics.Enable = true;
                config.Statistics.Arguments.Add("Mean", true);
                config.Statistics.Arguments.Add("Limit", new Argument(2.5));
                config.VandVEnable = true;
                config.VandVScriptFileName = "check.vbs";
                config.ExportPluginName = "CSV";
                config.ExportBinaryStrategy = ExportBinaryStrategy.Float64;
                config.ExportCompressedHeader = true;
            }, "names.ini", "check.vbs");
        }

        [Fact]
        public void ScratchConfigurationIsSavedAndReadBack()
        {
            var config = PreProcessorConfig.NewFromScratch(_folder, "plant");

            // NewFromScratch has already saved the configuration, so loading from the folder gives
            // back the same job ids. The defaults include the "TDM" export plug-in, name mapping
            // off and a set LastExportTime.
            var loaded = PreProcessorConfig.NewFromJson(Path.Combine(_folder, "plant"));

            Assert.Equal("plant", loaded.Name);
            Assert.Equal(config.Job_Load_Guid, loaded.Job_Load_Guid);
            Assert.Equal(config.Job_Export_Guid, loaded.Job_Export_Guid);
            Assert.Equal("TDM", loaded.ExportPluginName);
            Assert.False(loaded.NameMappingEnable);
            Assert.NotEqual(default(DateTime), loaded.LastExportTime);
        }

        [Fact]
        public void PackageLaysOutItsChain()
        {
            string tempDir;
            using (var package = new PreProcessorPackage(MakeFullPackage()))
            {
                // TempDir is captured inside the using block so the test can check after dispose
                // that the folder was deleted.
                tempDir = package.TempDir;
                Assert.True(Directory.Exists(tempDir));
                Assert.True(package.Config.NameMappingEnable);

                package.InitializePreProcessingChain(Destination);
            }

            Assert.False(Directory.Exists(tempDir));
            foreach (string job in new[] { Constants.LoadDataJobDir, Constants.StatCalcJobDir, Constants.ExportJobDir })
            {
                // A length of 0 shows that the main job files for load, statistics and export
                // exist but are empty.
                Assert.Equal(0, new FileInfo(Path.Combine(ProcessingPath, job, Constants.MainVBCJobFileName)).Length);
            }
            // V&V is enabled but gets no main job file; its script is copied into its job folder
            // instead, as the assertions below show. The name-mapping file goes to the load job
            // and the statistics arguments to their step file.
            Assert.False(File.Exists(Path.Combine(ProcessingPath, Constants.VnVJobDir, Constants.MainVBCJobFileName)));
            Assert.True(File.Exists(Path.Combine(ProcessingPath, Constants.ConfigurationFile)));
            Assert.Equal("content of names.ini", File.ReadAllText(Path.Combine(ProcessingPath, Constants.LoadDataJobDir, "names.ini")));
            Assert.Equal("content of check.vbs", File.ReadAllText(Path.Combine(ProcessingPath, Constants.VnVJobDir, "check.vbs")));
            Assert.Contains("Mean", File.ReadAllText(Path.Combine(ProcessingPath, Constants.StatCalcJobDir, Constants.StatCalcStepFileName)));
        }

        [Fact]
        public void JobReferencesCarryTheConfiguredArguments()
        {
            PreProcessorConfig config;
            using (var package = new PreProcessorPackage(MakeFullPackage()))
            {
                package.InitializePreProcessingChain(Destination);
                config = package.Config;
            }

            var load = config.CreateJobRef(JobType.LoadDataJob, ProcessingPath);
            Assert.Equal(config.Job_Load_Guid, load.Id);
            // Load job flags are stored as the strings "true" and "false", and a disabled step
            // gets an empty file name.
            Assert.Equal("true", load.Arguments.Items[Constants.PropNameMappingStepArgName].Value);
            Assert.Equal("names.ini", load.Arguments.Items[Constants.PropNameMappingStepCfgFileName].Value);
            Assert.Equal("false", load.Arguments.Items[Constants.UnitConvStepArgName].Value);
            Assert.Equal("", load.Arguments.Items[Constants.UnitConvStepCfgFileName].Value);

            var statistics = config.CreateJobRef(JobType.StatCalcJob, ProcessingPath);
            // Statistics arguments keep both value and type: the bool stays a Bool argument and
            // 2.5 stays a double.
            Assert.Equal(true, statistics.Arguments.Items["Mean"].Value);
            Assert.Equal(ArgumentType.Bool, statistics.Arguments.Items["Mean"].Type);
            Assert.Equal(2.5, statistics.Arguments.Items["Limit"].Value);

            var export = config.CreateJobRef(JobType.ExportJob, ProcessingPath);
            Assert.Equal("CSV", export.Arguments.Items[Constants.ExportDataPluginArgName].Value);
            // The Float64 strategy becomes the number 1, and the conflict strategy starts as 0.0
            // until per-file arguments replace it.
            Assert.Equal(1, export.Arguments.Items[Constants.ExportBinaryStrategyArgName].Value);
            Assert.Equal(true, export.Arguments.Items[Constants.ExportCompressedHeaderArgName].Value);
            Assert.Equal(0d, export.Arguments.Items[Constants.ExportConflictStrategyArgName].Value);

            var vnv = config.CreateJobRef(JobType.VandVJob, ProcessingPath);
            // The V&V reference takes its main file from the configured script name and uses the
            // processing adaptor type.
            Assert.Equal("check.vbs", vnv.MainFile);
            Assert.Equal(Constants.ProcessingAdaptorType, vnv.AdaptorType);

            // Per-file arguments for one source file. The test then checks that each job type
            // takes its own subset: load takes path and plug-in, V&V the export file name, export
            // the relative path and conflict strategy, and the batch the file view id 42.
            var procArgs = PreProcessorConfig.CreateProcessingArguments("/raw/a.tdms", "TDMS", 42, "/export", "plant", "a.tdm", Constants.ExportConflictStrategy_Replace);
            PreProcessorConfig.AddDynamicArgumentsToJob(load, procArgs);
            Assert.Equal("/raw/a.tdms", load.Arguments.Items[Constants.FilePathArgName].Value);
            Assert.Equal("TDMS", load.Arguments.Items[Constants.DataPluginArgName].Value);
            PreProcessorConfig.AddDynamicArgumentsToJob(vnv, procArgs);
            Assert.Equal("a.tdm", vnv.Arguments.Items[Constants.ExportFileNameArgName].Value);
            PreProcessorConfig.AddDynamicArgumentsToJob(export, procArgs);
            Assert.Equal("plant", export.Arguments.Items[Constants.ExportRelativePathArgName].Value);
            // The Replace strategy arrives as the integer 2 and replaces the 0.0 taken from the
            // configuration.
            Assert.Equal(2, export.Arguments.Items[Constants.ExportConflictStrategyArgName].Value);
            PreProcessorConfig.AddDynamicArgumentsToJob(statistics, procArgs);
            // Statistics gains nothing from per-file arguments and still holds only Mean and
            // Limit.
            Assert.Equal(2, statistics.Arguments.Items.Count);

            var batch = new BatchRef();
            PreProcessorConfig.AddDynamicArgumentsToBatch(batch, procArgs);
            Assert.Equal("42", batch.Arguments.Items[Constants.Batch_Result_Argument_FileViewID].Value);
            // A new batch's ProcessingStatus argument starts as "FAILURE".
            Assert.Equal("FAILURE", batch.Arguments.Items["ProcessingStatus"].Value);
        }

        [Fact]
        public void StatisticsOffGiveAnEmptyArgumentFile()
        {
            // An argument is added but Statistics.Enable stays false, so the statistics job ends
            // up with no arguments at all.
            using (var package = new PreProcessorPackage(MakePackage(config => config.Statistics.Arguments.Add("Mean", true))))
            {
                package.InitializePreProcessingChain(Destination);
                Assert.Empty(package.Config.CreateJobRef(JobType.StatCalcJob, ProcessingPath).Arguments.Items);
            }
        }

        /// <summary>
        /// Expects InitializePreProcessingChain to throw a plain Exception containing the message.
        /// Before the package is disposed, no processing folder may exist, TempDir must read as
        /// empty and its folder must be gone. The failing call itself therefore has to clean up.
        /// </summary>
        private void AssertChainFails(string package, string message)
        {
            using (var opened = new PreProcessorPackage(package))
            {
                // Captured before the failing call, because that call clears the property.
                string tempDir = opened.TempDir;
                var error = Assert.Throws<Exception>(() => opened.InitializePreProcessingChain(Destination));
                Assert.Contains(message, error.Message);
                Assert.False(Directory.Exists(ProcessingPath));
                Assert.Equal(string.Empty, opened.TempDir);
                Assert.False(Directory.Exists(tempDir));
            }
        }

        [Fact]
        public void BadPackagesFailAndLeaveNoChain()
        {
            string tampered = MakePackage(config => { });
            // Deleting the entry and creating it again replaces the whole checksum with a
            // different 32-character value while every other file stays as packed.
            using (ZipArchive zip = ZipFile.Open(tampered, ZipArchiveMode.Update))
            {
                zip.GetEntry("package.md5").Delete();
                using (var writer = new StreamWriter(zip.CreateEntry("package.md5").Open()))
                {
                    writer.Write("0123456789abcdef0123456789abcdef");
                }
            }
            AssertChainFails(tampered, "MD5 checksum is invalid");

            string noZip = Path.Combine(_folder, "plain.pak");
            File.WriteAllText(noZip, "not a zip");
            // A file that is not a zip fails with the same checksum message.
            AssertChainFails(noZip, "MD5 checksum is invalid");

            // Value mapping is switched on, but values.ini is never shipped.
            AssertChainFails(MakePackage(config =>
            {
                config.ValueMappingEnable = true;
                config.ValueMappingConfigFileName = "values.ini";
            }), "File for property value mapping missing");

            // A name starting with "../" points outside the package folder and is refused.
            AssertChainFails(MakePackage(config =>
            {
                config.UnitConversionEnable = true;
                config.UnitConversionConfigFileName = "../units.ini";
            }), "lies outside of its folder");
        }

        [Fact]
        public void JobReferencesFailWithoutTheirFilesOrForOtherJobTypes()
        {
            // Only an empty processing folder exists and no chain was laid out. V&V with a script
            // name, statistics, and load with name mapping on all fail for lack of their files.
            // AnalysisJob is not a pre-processing job and gives InvalidOperationException.
            var config = PreProcessorConfig.NewFromScratch(_folder, "plant");
            config.VandVScriptFileName = "check.vbs";
            Directory.CreateDirectory(ProcessingPath);

            Assert.Throws<ProcessingClientException>(() => config.CreateJobRef(JobType.VandVJob, ProcessingPath));
            Assert.Throws<ProcessingClientException>(() => config.CreateJobRef(JobType.StatCalcJob, ProcessingPath));
            config.NameMappingEnable = true;
            Assert.Throws<ProcessingClientException>(() => config.CreateJobRef(JobType.LoadDataJob, ProcessingPath));
            Assert.Throws<InvalidOperationException>(() => config.CreateJobRef(JobType.AnalysisJob, ProcessingPath));

            // A cast value matching none of the handled job types makes AddDynamicArgumentsToJob
            // throw ProcessingException, even with empty arguments.
            var job = new JobRef(Guid.NewGuid()) { Type = (JobType)42 };
            var procArgs = PreProcessorConfig.CreateProcessingArguments("", "", 0, "", "", "", 0);
            Assert.Throws<ProcessingException>(() => PreProcessorConfig.AddDynamicArgumentsToJob(job, procArgs));
        }
    }
}
