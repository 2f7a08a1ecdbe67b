/*
 * Holds the settings of a preprocessing package: which load steps, statistics, V&V and export are
 * enabled, and which files they use. It turns those settings into JobRef descriptions for the
 * processing pipeline. NewFromScratch and NewFromJson create or load it through ConfigBase.
 * CreateJobRef then dispatches by job type to a private builder, which first checks that the files
 * and embedded job resources it needs exist and then fills an ArgumentCollection with fixed
 * settings and empty placeholders. Per file, CreateProcessingArguments bundles the file-specific
 * values, and AddDynamicArgumentsToJob and AddDynamicArgumentsToBatch add them to each job and to
 * the batch.
 */
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;
using NationalInstruments.TDM.Processing.Utils.Exceptions;
using System;
using System.IO;
using System.Reflection;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor
{
    public class PreProcessorConfig : ConfigBase
    {
        /// <summary>
        /// Id given to the JobRef built for the load step; the other three Guid fields play the
        /// same role for the statistics, V&amp;V and export jobs.
        /// </summary>
        [JsonProperty("Job_Load_Guid")]
        public Guid Job_Load_Guid;

        [JsonProperty("Job_Statistics_Guid")]
        public Guid Job_Statistics_Guid;

        [JsonProperty("Job_VnV_Guid")]
        public Guid Job_VnV_Guid;

        [JsonProperty("Job_Export_Guid")]
        public Guid Job_Export_Guid;

        /// <summary>
        /// Specify if the DataFiles should converted by the UnitConversion Vi.
        /// </summary>
        [JsonProperty("UnitConversionEnable")]
        public bool UnitConversionEnable = false;

        /// <summary>
        /// Specify if the DataFiles should converted by the ValueMapping Vi.
        /// </summary>
        [JsonProperty("ValueMappingEnable")]
        public bool ValueMappingEnable = false;

        /// <summary>
        /// Specify if the DataFiles should converted by the NameMapping Vi.
        /// </summary>
        [JsonProperty("NameMappingEnable")]
        public bool NameMappingEnable = false;

        /// <summary>
        /// Specify if the DataFiles should converted by the VandV Vi.
        /// </summary>
        [JsonProperty("VandVEnable")]
        public bool VandVEnable = false;

        /// <summary>
        /// Specify if the DataFiles should converted by the ExportTDMCompressed Vi.
        /// </summary>
        [JsonProperty("ExportCompressedHeader")]
        public bool ExportCompressedHeader = false;

        /// <summary>
        /// Specify the TDM export binary strategy attribute
        /// </summary>
        [JsonProperty("ExportBinaryStrategy")]
        public ExportBinaryStrategy ExportBinaryStrategy;

        [JsonProperty("IsDefaultPackage")]
        public Boolean IsDefaultPackage;

        /// <summary>
        /// Filename and path to the UnitConversion.init file for the UnitConversion step.
        /// </summary>
        [JsonProperty("UnitConversionConfigFileName")]
        public string UnitConversionConfigFileName = string.Empty;

        /// <summary>
        /// Filename and path to the ValueDescription.init file for the ValueMapping step.
        /// </summary>
        [JsonProperty("ValueMappingConfigFileName")]
        public string ValueMappingConfigFileName = string.Empty;

        /// <summary>
        /// Filename and path to the configuration file for the NameMapping step.
        /// </summary>
        [JsonProperty("NameMappingConfigFileName")]
        public string NameMappingConfigFileName = string.Empty;

        /// <summary>
        /// Filename and path to the .vbs file for the VandV step.
        /// </summary>
        [JsonProperty("VandVScriptFileName")]
        public string VandVScriptFileName = string.Empty;

        /// <summary>
        /// Name of the File Format for TDM file format
        /// </summary>
        [JsonProperty("ExportPluginName")]
        public string ExportPluginName = "TDM";

        /// <summary>
        /// The setter is private, so outside this class the collection created in the constructor,
        /// or read from JSON, is edited in place rather than replaced.
        /// </summary>
        [JsonProperty("Tags")]
        public ArgumentCollection Tags{get; private set;}

        /// <summary>
        /// Statistics.Enable and Statistics.Arguments decide what PreProcessorPackage writes into
        /// StatCalc.json for the statistics job.
        /// </summary>
        [JsonProperty("Statistics")]
        public StatisticsConfig Statistics{ get; set; }

        /// <summary>
        /// Newtonsoft calls this before filling members. Every instance therefore starts with fresh
        /// job GUIDs and non-null Statistics and Tags, and any values present in the JSON then
        /// replace them.
        /// </summary>
        [JsonConstructor]
        public PreProcessorConfig() : base()
        {
            Job_Load_Guid = Guid.NewGuid();
            Job_Statistics_Guid = Guid.NewGuid();
            Job_VnV_Guid = Guid.NewGuid();
            Job_Export_Guid = Guid.NewGuid();
            Statistics = new StatisticsConfig();
            Tags = new ArgumentCollection();
        }

        /// <summary>
        /// After the base class stamps an export, all four job ids are regenerated, so JobRefs
        /// built from the exported config do not share ids with those built before.
        /// </summary>
        protected override void SetLastExportStamps()
        {
            base.SetLastExportStamps();
            Job_Load_Guid = Guid.NewGuid();
            Job_Statistics_Guid = Guid.NewGuid();
            Job_VnV_Guid = Guid.NewGuid();
            Job_Export_Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Loading is delegated entirely to ConfigBase's generic reader.
        /// </summary>
        public static PreProcessorConfig NewFromJson(string pathToJson)
        {
            return ConfigBase.NewFromJson<PreProcessorConfig>(pathToJson);
        }

        /// <summary>
        /// Builds a default config, gives it the name, and saves it at once to pathToRootFolder
        /// joined with that same name, so the saved file name equals the config name.
        /// </summary>
        public static PreProcessorConfig NewFromScratch(string pathToRootFolder, string name)
        {
            string jsonFilePath = Path.Combine(pathToRootFolder, name);
            PreProcessorConfig config = new PreProcessorConfig();
            config.SetName(name);
            ConfigBase.SaveToFile(config, jsonFilePath);
            return config;
        }

        /// <summary>
        /// Dispatches on the job type; AnalysisJob and any other unlisted type throw
        /// InvalidOperationException. The export builder is the only one that ignores
        /// PackageFolderPath.
        /// </summary>
        public JobRef CreateJobRef(JobType jobType, string PackageFolderPath)
        {
            switch (jobType)
            {
                case JobType.LoadDataJob:
                    return CreateLoadDataJob(PackageFolderPath);
                case JobType.StatCalcJob:
                    return CreateStatJob(PackageFolderPath);
                case JobType.VandVJob:
                    return CreateVnvJob(PackageFolderPath);
                case JobType.ExportJob:
                    return CreateExportJob();
                default:
                    throw new InvalidOperationException(string.Format("Creating JobRef for {0} is not supported.", jobType.ToString()));
            }
        }

        /// <summary>
        /// Looks for the enabled mapping and conversion files in the LoadDataJob subfolder of
        /// packageFolderPath. This matches the layout
        /// PreProcessorPackage.InitializePreProcessingChain creates when packageFolderPath is its
        /// Processing folder.
        /// </summary>
        private JobRef CreateLoadDataJob(string packageFolderPath)
        {
            string LoadDataJobPath = Path.Combine(
                packageFolderPath, 
                Constants.LoadDataJobDir);

            // Each enabled step must have its config file present, and the first missing one
            // aborts with a ProcessingClientException naming it. Disabled steps are not checked at
            // all.
            if (NameMappingEnable && (!File.Exists(Path.Combine(LoadDataJobPath, NameMappingConfigFileName))))
            {
                throw new ProcessingClientException(string.Format(
                    "PreProcessing Job '{0}': the file '{1}' does not exist.", Constants.LoadDataJobName, NameMappingConfigFileName));
            }

            if (ValueMappingEnable && (!File.Exists(Path.Combine(LoadDataJobPath, ValueMappingConfigFileName))))
            {
                throw new ProcessingClientException(string.Format(
                    "PreProcessing Job '{0}': the file '{1}' does not exist.", Constants.LoadDataJobName, ValueMappingConfigFileName));
            }

            if (UnitConversionEnable && (!File.Exists(Path.Combine(LoadDataJobPath, UnitConversionConfigFileName))))
            {
                throw new ProcessingClientException(string.Format(
                    "PreProcessing Job '{0}': the file '{1}' does not exist.", Constants.LoadDataJobName, UnitConversionConfigFileName));
            }

            CheckEmbeddedResource(Constants.EmbeddedResourceLoadDataJobName);

            // FilePath and DataPlugin start empty and are filled per file by
            // AddDynamicArgumentsToJob. Step flags are passed as the strings "true" or "false",
            // and a disabled step gets an empty file name even if one is configured.
            ArgumentCollection jobArguments = new ArgumentCollection();
            jobArguments.Add(Constants.FilePathArgName, "");
            jobArguments.Add(Constants.DataPluginArgName, "");
            jobArguments.Add(
                Constants.PropNameMappingStepArgName,
                NameMappingEnable ? "true" : "false");
            jobArguments.Add(
                Constants.PropNameMappingStepCfgFileName,
                NameMappingEnable ? NameMappingConfigFileName : "");
            jobArguments.Add(
                Constants.PropValueMappingStepArgName,
                ValueMappingEnable ? "true" : "false");
            jobArguments.Add(
                Constants.PropValueMappingStepCfgFileName,
                ValueMappingEnable ? ValueMappingConfigFileName : "");
            jobArguments.Add(
                Constants.UnitConvStepArgName,
                UnitConversionEnable ? "true" : "false");
            jobArguments.Add(
                Constants.UnitConvStepCfgFileName,
                UnitConversionEnable ? UnitConversionConfigFileName : "");

            // MainFile stays empty here; the V&V builder is the only one that sets it.
            JobRef jobRef = new JobRef(Job_Load_Guid)
            {
                Name = Constants.LoadDataJobName,
                AdaptorType = Constants.ProcessingAdaptorType,
                Type = JobType.LoadDataJob,
                Arguments = jobArguments,
                MainFile = String.Empty
            };
            return jobRef;
        }

        /// <summary>
        /// The resource check runs before the file check, so a missing embedded job is reported
        /// even when StatCalc.json is also absent.
        /// </summary>
        private JobRef CreateStatJob(string packageFolderPath)
        {
            CheckEmbeddedResource(Constants.EmbeddedResourceStatCalcJobName);

            // reading content of stat step configuration file
            string statConfigFilePath = Path.Combine(
                Path.Combine(packageFolderPath, Constants.StatCalcJobDir),
                Constants.StatCalcStepFileName);

            // InitializePreProcessingChain writes this file whether or not statistics are enabled,
            // so after that call it exists in the matching folder.
            if(!File.Exists(statConfigFilePath))
            {
                throw new ProcessingClientException(string.Format(
                    "PreProcessing Job '{0}': the file '{1}' does not exist.",
                    Constants.StatCalcJobName,
                    Constants.StatCalcStepFileName));
            }

            // Read as UTF-8, the same encoding InitializePreProcessingChain writes it with.
            string arguments_as_string = File.ReadAllText(statConfigFilePath, System.Text.Encoding.UTF8);

            // A blank or whitespace-only file yields an empty argument collection. Otherwise the
            // whole file is parsed as a JSON ArgumentCollection, and malformed JSON makes
            // JsonConvert throw.
            ArgumentCollection jobArguments = String.IsNullOrWhiteSpace(arguments_as_string) ?
                new ArgumentCollection() : JsonConvert.DeserializeObject<ArgumentCollection>(arguments_as_string);

            JobRef jobRef = new JobRef(Job_Statistics_Guid)
            {
                Name = Constants.StatCalcJobName,
                AdaptorType = Constants.ProcessingAdaptorType,
                Type = JobType.StatCalcJob,
                Arguments = jobArguments,
                MainFile = String.Empty
            };
            return jobRef;
        }

        /// <summary>
        /// Unlike the other builders, this one checks the script file regardless of VandVEnable.
        /// With an empty VandVScriptFileName the combined path is the folder itself, so File.Exists
        /// returns false and the call throws.
        /// </summary>
        private JobRef CreateVnvJob(string processingPath)
        {
            if (!File.Exists(Path.Combine(
                Path.Combine(processingPath, Constants.VnVJobDir),
                VandVScriptFileName)))
            {
                throw new ProcessingClientException(string.Format(
                    "PreProcessing Job '{0}': the file '{1}' does not exist.", Constants.VnvJobName, VandVScriptFileName));
            }

            // The three export path arguments are placeholders that AddDynamicArgumentsToJob fills
            // per file.
            ArgumentCollection jobArguments = new ArgumentCollection();
            jobArguments.Add(Constants.ExportRootPathArgName, "");
            jobArguments.Add(Constants.ExportRelativePathArgName, "");
            jobArguments.Add(Constants.ExportFileNameArgName, "");

            // MainFile carries the V&V script name, which is the same name
            // InitializePreProcessingChain copies into the VnVJob folder.
            JobRef jobRef = new JobRef(Job_VnV_Guid)
            {
                Name = Constants.VnvJobName,
                AdaptorType = Constants.ProcessingAdaptorType,
                Type = JobType.VandVJob,
                Arguments = jobArguments,
                MainFile = VandVScriptFileName
            };
            return jobRef;
        }

        /// <summary>
        /// Needs no folder path, because the export job's only checked prerequisite is the embedded
        /// resource.
        /// </summary>
        private JobRef CreateExportJob()
        {
            CheckEmbeddedResource(Constants.EmbeddedResourceExportJobName);

            ArgumentCollection jobArguments = new ArgumentCollection();
            jobArguments.Add(Constants.FilePathArgName, "");
            jobArguments.Add(Constants.DataPluginArgName, "");
            jobArguments.Add(Constants.ExportRootPathArgName, "");
            jobArguments.Add(Constants.ExportRelativePathArgName, "");
            jobArguments.Add(Constants.ExportFileNameArgName, "");
            jobArguments.Add(Constants.ExportDataPluginArgName, ExportPluginName);
            // The conflict strategy starts as 0d, the numeric value of
            // ExportConflictStrategy_Error. AddDynamicArgumentsToJob later supplies the per-file
            // value as an int.
            jobArguments.Add(Constants.ExportConflictStrategyArgName, new Argument(0d));
            jobArguments.Add(Constants.ExportCompressedHeaderArgName, ExportCompressedHeader);
            // The enum is stored as its integer value.
            jobArguments.Add(Constants.ExportBinaryStrategyArgName, (int)ExportBinaryStrategy);

            JobRef jobRef = new JobRef(Job_Export_Guid)
            {
                Name = Constants.ExportJobName,
                AdaptorType = Constants.ProcessingAdaptorType,
                Type = JobType.ExportJob,
                Arguments = jobArguments,
                MainFile = String.Empty
            };

            return jobRef;
        }

        /// <summary>
        /// Opens the named manifest resource only to test for it. A null stream means the executing
        /// assembly does not embed that name, and the using block disposes the stream right away.
        /// </summary>
        private void CheckEmbeddedResource(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new ProcessingClientException(string.Format(
                        "Embedded Resource file missing '{0}'", name));
                }
            }
        }

        /// <summary>
        /// Gathers the per-file values into one ProcessingArguments for AddDynamicArgumentsToJob
        /// and AddDynamicArgumentsToBatch. The uint conflict strategy, one of the values 0 to 3
        /// defined in Constants, is cast to int.
        /// </summary>
        public static ProcessingArguments CreateProcessingArguments(
            string fullpath,
            string storetype,
            Int64 fileviewID,
            string exportRootPath,
            string exportRelativePath,
            string exportFileName,
            uint exportConflictStrategy)
        {
            return new ProcessingArguments()
            {
                DataPlugin = storetype,
                FileViewId = fileviewID,
                Path = fullpath,
                ExportRootPath = exportRootPath,
                ExportRelativePath = exportRelativePath,
                ExportFileName = exportFileName,
                ExportConflictStrategy = (int)exportConflictStrategy
            };
        }

        /// <summary>
        /// Adds file-specific values to a JobRef built by CreateJobRef, under the same keys it
        /// seeded with empty strings. Load and export jobs also get a new empty DataLinks list, and
        /// their failures are wrapped in a ProcessingException, while V&amp;V failures propagate
        /// unwrapped. Statistics and analysis jobs need nothing, and any other type throws.
        /// </summary>
        public static void AddDynamicArgumentsToJob(JobRef jobRef, ProcessingArguments procArgs)
        {
            switch (jobRef.Type)
            {
                case JobType.LoadDataJob:
                    try
                    {
                        jobRef.DataLinks = new System.Collections.Generic.List<string>();
                        jobRef.AddArgument(Constants.FilePathArgName, new Argument(procArgs.Path));
                        jobRef.AddArgument(Constants.DataPluginArgName, new Argument(procArgs.DataPlugin));
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingException("PatchJobArguments", "LoadDataJob patching arguments failed.", e.Message, e);
                    }
                    break;
                case JobType.VandVJob:
                    jobRef.AddArgument(Constants.ExportRootPathArgName, new Argument(procArgs.ExportRootPath));
                    jobRef.AddArgument(Constants.ExportRelativePathArgName, new Argument(procArgs.ExportRelativePath));
                    jobRef.AddArgument(Constants.ExportFileNameArgName, new Argument(procArgs.ExportFileName));
                    break;
                case JobType.ExportJob:
                    try
                    {
                        jobRef.DataLinks = new System.Collections.Generic.List<string>();
                        jobRef.AddArgument(Constants.FilePathArgName, new Argument(procArgs.Path));
                        jobRef.AddArgument(Constants.DataPluginArgName, new Argument(procArgs.DataPlugin));
                        jobRef.AddArgument(Constants.ExportRootPathArgName, new Argument(procArgs.ExportRootPath));
                        jobRef.AddArgument(Constants.ExportRelativePathArgName, new Argument(procArgs.ExportRelativePath));
                        jobRef.AddArgument(Constants.ExportFileNameArgName, new Argument(procArgs.ExportFileName));
                        jobRef.AddArgument(Constants.ExportConflictStrategyArgName, new Argument(procArgs.ExportConflictStrategy));
                    }
                    catch (Exception e)
                    {
                        throw new ProcessingException("PatchJobArguments", "ExportJob patching arguments failed.", e.Message, e);
                    }
                    break;
                case JobType.StatCalcJob:
                case JobType.AnalysisJob:
                    break;
                default:
                    throw new ProcessingException("PatchJobArguments", "Unsupported job type while patching job arguments.", "Unknown Job Type: " + jobRef.Type.ToString(), null);
            }
        }

        /// <summary>
        /// Records the file view id as a string and starts the batch with a ProcessingStatus
        /// argument of "FAILURE".
        /// </summary>
        public static void AddDynamicArgumentsToBatch(BatchRef batchRef, ProcessingArguments procArgs)
        {
            batchRef.AddArgument(Constants.Batch_Result_Argument_FileViewID, new Argument(procArgs.FileViewId.ToString()));
            batchRef.AddArgument("ProcessingStatus", new Argument("FAILURE"));
        }
    }
}
