/*
 * Describes a preprocessing package's settings as a JSON-serialized config and turns them into
 * four chained jobs: load data, statistics calculation, VnV and export. CreateJobRef first checks
 * that each job's script and any enabled step files exist in that job's folder. It then builds a
 * JobRef that carries the job's GUID and a static argument collection, with the per-file values
 * left as empty placeholders. For each file, CreateProcessingArguments gathers those values, and
 * AddDynamicArgumentsToJob and AddDynamicArgumentsToBatch add them to the jobs and the batch under
 * the same argument names. The job GUIDs are drawn in the constructor and drawn again on each
 * export stamp.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;

using NationalInstruments.TDM.Processing.Utils;
using ProcMessageLib = NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils.Exceptions;

namespace NationalInstruments.TDM.DataFinder.SharedObjects
{
	//Needs to be public because PropertyValue is public...
	public class StatisticsConfig
	{
		[JsonProperty("Name")]
		public string Name;

		[JsonProperty("Enable")]
		public bool Enable;

		/// <summary>
		/// Created empty in the constructor, so it is not null on a fresh instance; the package
		/// writes it into the statistics job's StatCalc.json when Enable is true.
		/// </summary>
		[JsonProperty("Arguments")]
		public ProcMessageLib.ArgumentCollection Arguments { get; private set; }

		/// <summary>
		/// Starts with an empty argument collection, so the package can serialize Arguments without
		/// a null check.
		/// </summary>
		public StatisticsConfig()
		{
			Arguments = new ProcMessageLib.ArgumentCollection();
		}
	}

	public class PreProcessorConfig : ConfigBase
	{
		/// <summary>
		/// Identifier given to the load-data JobRef; each of the four job GUIDs is fresh per
		/// instance and is drawn again by SetLastExportStamps.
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
		/// The unit conversion, value mapping and name mapping flags each gate two things: the file
		/// check in CreateLoadDataJob and the "true"/"false" argument passed to the load job. Value
		/// mapping and name mapping default to off.
		/// </summary>
		[JsonProperty("UnitConversionEnable")]
		public bool UnitConversionEnable;
		[JsonProperty("ValueMappingEnable")]
		public bool ValueMappingEnable = false;
		[JsonProperty("NameMappingEnable")]
		public bool NameMappingEnable = false;
		/// <summary>
		/// Gates copying the VnV script into the VnV job folder; CreateVnvJob checks for the script
		/// whether or not this is set.
		/// </summary>
		[JsonProperty("VandVEnable")]
		public bool VandVEnable;
		[JsonProperty("IsDefaultPackage")]
		public bool IsDefaultPackage;

		/// <summary>
		/// These names are joined under a job folder (LoadDataJob or VnVJob) and, when their step
		/// is enabled, must name files that exist there.
		/// </summary>
		[JsonProperty("UnitConversionConfigFileName")]
		public string UnitConversionConfigFileName = string.Empty;
		[JsonProperty("ValueMappingConfigFileName")]
		public string ValueMappingConfigFileName = string.Empty;
		[JsonProperty("NameMappingConfigFileName")]
		public string NameMappingConfigFileName = string.Empty;
		[JsonProperty("VandVScriptFileName")]
		public string VandVScriptFileName = string.Empty;

		/// <summary>
		/// Passed unchanged as the ExportDataPlugin argument of the export job.
		/// </summary>
		[JsonProperty("ExportPluginName")]
		public string ExportPluginName = "TDM";	//special argument, only used to initiate ExportJob

		[JsonProperty("Tags")]
		public ProcMessageLib.ArgumentCollection Tags { get; private set; }

		[JsonProperty("Statistics")]
		public StatisticsConfig Statistics { get; set; }

		/// <summary>
		/// Deserialization runs this constructor first, so the GUIDs, Statistics and Tags get fresh
		/// values that JSON properties may then overwrite; they stay set when the JSON leaves them
		/// out.
		/// </summary>
		[JsonConstructor]
		public PreProcessorConfig()
		{
			Job_Load_Guid = Guid.NewGuid();
			Job_Statistics_Guid = Guid.NewGuid();
			Job_VnV_Guid = Guid.NewGuid();
			Job_Export_Guid = Guid.NewGuid();

			Statistics = new StatisticsConfig();
			Tags = new ProcMessageLib.ArgumentCollection();
		}

		/// <summary>
		/// Calls the base stamping first, then draws all four job GUIDs again, so JobRefs built
		/// after this export carry identifiers that differ from the previous export's.
		/// </summary>
		protected override void SetLastExportStamps()
		{
			base.SetLastExportStamps();

			//make sure that for each export we have different guids
			Job_Load_Guid = Guid.NewGuid();
			Job_Statistics_Guid = Guid.NewGuid();
			Job_VnV_Guid = Guid.NewGuid();
			Job_Export_Guid = Guid.NewGuid();
		}

		public static PreProcessorConfig NewFromJson(string pathToJson)
		{
			return NewFromJson<PreProcessorConfig>(pathToJson);
		}

		/// <summary>
		/// Builds a default config, saves it to the root folder joined with name (root "pkgs" and
		/// name "A" save to pkgs/A with the platform separator) and returns the in-memory instance.
		/// </summary>
		public static PreProcessorConfig NewFromScratch(string pathToRootFolder, string name)
		{
			string path = Path.Combine(pathToRootFolder, name);
			var config = new PreProcessorConfig();
			config.SetName(name);
			SaveToFile(config, path);
			return config;
		}

		/// <summary>
		/// packageFolderPath must be the folder that holds the job subfolders, because each builder
		/// joins its job directory name straight onto it. Types without a builder, such as CUSTOM,
		/// throw InvalidOperationException.
		/// </summary>
		public ProcMessageLib.JobRef CreateJobRef(ProcMessageLib.JobType jobType, string packageFolderPath)
		{
			switch (jobType)
			{
				case ProcMessageLib.JobType.LOADED:
					return CreateLoadDataJob(packageFolderPath);
				case ProcMessageLib.JobType.STATCALC:
					return CreateStatJob(packageFolderPath);
				case ProcMessageLib.JobType.VNV:
					return CreateVnvJob(packageFolderPath);
				case ProcMessageLib.JobType.EXPORT:
					return CreateExportJob(packageFolderPath);
				default:
					throw new InvalidOperationException($"Creating JobRef for {jobType.ToString()} is not supported.");
			}
		}

		/// <summary>
		/// Validates before building: each enabled mapping or conversion step needs its config file
		/// in LoadDataJob, and the first missing file throws ProcessingClientException.
		/// </summary>
		private ProcMessageLib.JobRef CreateLoadDataJob(string packageFolderPath)
		{
			string argumentFolderPath = Path.Combine(packageFolderPath, PreProcessorConstants.LoadDataJobDir);

			if ((NameMappingEnable) && (!File.Exists(Path.Combine(argumentFolderPath, NameMappingConfigFileName))))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.LoadDataJobName}': the file '{NameMappingConfigFileName}' does not exist.");
			}
			if ((ValueMappingEnable) && (!File.Exists(Path.Combine(argumentFolderPath, ValueMappingConfigFileName))))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.LoadDataJobName}': the file '{ValueMappingConfigFileName}' does not exist.");
			}
			if ((UnitConversionEnable) && (!File.Exists(Path.Combine(argumentFolderPath, UnitConversionConfigFileName))))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.LoadDataJobName}': the file '{UnitConversionConfigFileName}' does not exist.");
			}
			string vbsFilePath = Path.Combine(argumentFolderPath, "Main.vbsp");
			string vbcFilePath = Path.Combine(argumentFolderPath, "Main.vbcp");
			// Either Main.vbsp or Main.vbcp is accepted; the message names Main.vbsp even when
			// both are absent.
			if (!File.Exists(vbsFilePath) && !File.Exists(vbcFilePath))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.LoadDataJobName}': the file '{"Main.vbsp"}' does not exist.");
			}

			ProcMessageLib.ArgumentCollection jobArgs = new ProcMessageLib.ArgumentCollection();
			// Import path and data plugin start empty; AddDynamicArgumentsToJob supplies them for
			// each file under these same names.
			jobArgs.Add(PreProcessorConstants.FilePathArgName, "");
			jobArgs.Add(PreProcessorConstants.DataPluginArgName, "");
			// Each step gets a flag and a file name, or "" when it is off. For example,
			// NameMappingEnable true with "names.json" yields "true" and "names.json"; false
			// yields "false" and "".
			jobArgs.Add(PreProcessorConstants.PropNameMappingStepArgName, NameMappingEnable ? "true" : "false"); // RW-3260
			jobArgs.Add(PreProcessorConstants.PropNameMappingStepCfgFileName, NameMappingEnable ? NameMappingConfigFileName : ""); // RW-3260
			jobArgs.Add(PreProcessorConstants.PropValueMappingStepArgName, ValueMappingEnable ? "true" : "false"); // RW-3260
			jobArgs.Add(PreProcessorConstants.PropValueMappingStepCfgFileName, ValueMappingEnable ? ValueMappingConfigFileName : ""); // RW-3260
			jobArgs.Add(PreProcessorConstants.UnitConvStepArgName, UnitConversionEnable ? "true" : "false"); // RW-3260
			jobArgs.Add(PreProcessorConstants.UnitConvStepCfgFileName, UnitConversionEnable ? UnitConversionConfigFileName : ""); // RW-3260

			// Uses the config's load GUID, so repeated calls between export stamps return JobRefs
			// with the same identifier.
			return new ProcMessageLib.JobRef(Job_Load_Guid)
			{
				Name = PreProcessorConstants.LoadDataJobName,
				AdaptorType = PreProcessorConstants.ProcessingAdaptorType,
				Type = ProcMessageLib.JobType.LOADED,
				Arguments = jobArgs,
				MainFile = string.Empty
			};
		}

		/// <summary>
		/// Needs a main script and StatCalc.json in StatCalcJob; the JSON file's content becomes
		/// the job arguments directly.
		/// </summary>
		private ProcMessageLib.JobRef CreateStatJob(string packageFolderPath)
		{
			// The literal matches PreProcessorConstants.StatCalcJobDir, the folder into which
			// InitializePreProcessingChain writes StatCalc.json.
			string argumentFolderPath = Path.Combine(packageFolderPath, "StatCalcJob");
			string vbsFilePath = Path.Combine(argumentFolderPath, "Main.vbsp");
			string vbcFilePath = Path.Combine(argumentFolderPath, "Main.vbcp");
			if (!File.Exists(vbsFilePath) && !File.Exists(vbcFilePath))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.StatCalcJobName}': the file '{"Main.vbsp"}' does not exist.");
			}
			string statCalcFile = Path.Combine(argumentFolderPath, "StatCalc.json");
			if (!File.Exists(statCalcFile))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.StatCalcJobName}': the file '{PreProcessorConstants.StatCalcStepFileName}' does not exist.");
			}
			string content = File.ReadAllText(statCalcFile, Encoding.UTF8);
			// A blank or whitespace-only StatCalc.json gives an empty argument collection without
			// calling the deserializer.
			ProcMessageLib.ArgumentCollection jobArgs = string.IsNullOrWhiteSpace(content)
				? new ProcMessageLib.ArgumentCollection()
				: JsonConvert.DeserializeObject<ProcMessageLib.ArgumentCollection>(content);

			return new ProcMessageLib.JobRef(Job_Statistics_Guid)
			{
				Name = PreProcessorConstants.StatCalcJobName,
				AdaptorType = PreProcessorConstants.ProcessingAdaptorType,
				Type = ProcMessageLib.JobType.STATCALC,
				Arguments = jobArgs,
				MainFile = string.Empty
			};
		}

		/// <summary>
		/// Checks that the configured VnV script exists in VnVJob and names it as MainFile, so the
		/// script, rather than a Main file, is what this job runs from.
		/// </summary>
		private ProcMessageLib.JobRef CreateVnvJob(string processingPath)
		{
			//RELEASE-1081
			string fileName = VandVScriptFileName;
			string argumentFolderPath = Path.Combine(processingPath, PreProcessorConstants.VnVJobDir);

			if (!File.Exists(Path.Combine(argumentFolderPath, fileName)))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.VnvJobName}': the file '{VandVScriptFileName}' does not exist.");
			}

			//RELEASE-747
			var jobArgs = new ProcMessageLib.ArgumentCollection();
			// The three export-location arguments start empty and are filled for each file by the
			// VNV case of AddDynamicArgumentsToJob.
			jobArgs.Add(PreProcessorConstants.ExportRootPathArgName, "");
			jobArgs.Add(PreProcessorConstants.ExportRelativePathArgName, "");
			jobArgs.Add(PreProcessorConstants.ExportFileNameArgName, "");

			return new ProcMessageLib.JobRef(Job_VnV_Guid)
			{
				Name = PreProcessorConstants.VnvJobName,
				AdaptorType = PreProcessorConstants.ProcessingAdaptorType,
				Type = ProcMessageLib.JobType.VNV,
				Arguments = jobArgs,
				MainFile = VandVScriptFileName
			};
		}

		/// <summary>
		/// Uses the same script check as the load and statistics jobs, accepting Main.vbsp or
		/// Main.vbcp in ExportJob.
		/// </summary>
		private ProcMessageLib.JobRef CreateExportJob(string processingPath)
		{
			string argumentFolderPath = Path.Combine(processingPath, PreProcessorConstants.ExportJobDir);

			string vbsFilePath = Path.Combine(argumentFolderPath, "Main.vbsp");
			string vbcFilePath = Path.Combine(argumentFolderPath, "Main.vbcp");
			if (!File.Exists(vbsFilePath) && !File.Exists(vbcFilePath))
			{
				throw new ProcessingClientException($@"PreProcessing Job '{PreProcessorConstants.ExportJobName}': the file '{"Main.vbsp"}' does not exist.");
			}

			//RELEASE-657 define job arguments within the processingPath argument collection
			//--> LoadData & Export  will patch filepath and dataplugin
			
			var jobArgs = new ProcMessageLib.ArgumentCollection();
			jobArgs.Add(PreProcessorConstants.FilePathArgName, "");
			jobArgs.Add(PreProcessorConstants.DataPluginArgName, "");

			//--> Export will patch exportPath and exportFilename
			jobArgs.Add(PreProcessorConstants.ExportRootPathArgName, "");
			jobArgs.Add(PreProcessorConstants.ExportRelativePathArgName, "");
			jobArgs.Add(PreProcessorConstants.ExportFileNameArgName, "");
			jobArgs.Add(PreProcessorConstants.ExportDataPluginArgName, ExportPluginName);
			// Starts at ExportConflictStrategy_Error (0); the per-file strategy from
			// ProcessingArguments is added later by AddDynamicArgumentsToJob.
			jobArgs.Add(PreProcessorConstants.ExportConflictStrategyArgName, new ProcMessageLib.Argument(PreProcessorConstants.ExportConflictStrategy_Error));

			return new ProcMessageLib.JobRef(Job_Export_Guid)
			{
				Name = PreProcessorConstants.ExportJobName,
				AdaptorType = PreProcessorConstants.ProcessingAdaptorType,
				Type = ProcMessageLib.JobType.EXPORT,
				Arguments = jobArgs,
				MainFile = string.Empty
			};
		}

		/// <summary>
		/// Packs the per-file values into one ProcessingArguments object. The conflict strategy is
		/// cast from uint to int; for example, ExportConflictStrategy_Replace, 2, becomes 2.
		/// </summary>
		public static ProcMessageLib.ProcessingArguments CreateProcessingArguments(
			string fullpath,
			string storetype,
			long fileviewID,
			string exportRootPath,
			string exportRelativePath,
			string exportFileName,
			uint exportConflictStrategy)
		{
			//RELEASE-657 all dynamic arguments, provided by DataFinder need to be added here
			ProcMessageLib.ProcessingArguments procArgs = new ProcMessageLib.ProcessingArguments()
			{
				DataPlugin = storetype,
				FileViewId = fileviewID,
				Path = fullpath,
				ExportRootPath = exportRootPath,
				ExportRelativePath = exportRelativePath,
				ExportFileName = exportFileName,
				ExportConflictStrategy = (int)exportConflictStrategy
			};

			return procArgs;
		}

		/// <summary>
		/// Adds per-file values to a JobRef built by CreateJobRef, keyed by the argument names its
		/// builder declared. Load and export jobs also get a new empty DataLinks list, and their
		/// failures are wrapped in ProcessingException. STATCALC and CUSTOM take nothing, and any
		/// other unknown type throws.
		/// </summary>
		public static void AddDynamicArgumentsToJob(ProcMessageLib.JobRef jobRef, ProcMessageLib.ProcessingArguments procArgs)
		{
			switch (jobRef.Type)
			{
				case ProcMessageLib.JobType.LOADED:
					try
					{
						// Replaces any earlier DataLinks with an empty list before the arguments
						// are added.
						jobRef.DataLinks = new List<string>();
						jobRef.AddArgument(PreProcessorConstants.FilePathArgName, new ProcMessageLib.Argument(procArgs.Path));	//RELEASE-657
						jobRef.AddArgument(PreProcessorConstants.DataPluginArgName, new ProcMessageLib.Argument(procArgs.DataPlugin));	//RELEASE-657
					}
					catch (Exception e)
					{
						throw new ProcessingException("PatchJobArguments", "LoadDataJob patching arguments failed.", e.Message, e);
					}
					break;
				case ProcMessageLib.JobType.STATCALC:
				case ProcMessageLib.JobType.CUSTOM:
					//do nothing
					break;
				// VnV failures are not wrapped, so exceptions from AddArgument surface as they
				// are.
				case ProcMessageLib.JobType.VNV:
					//RELEASE-747
					jobRef.AddArgument(PreProcessorConstants.ExportRootPathArgName, new ProcMessageLib.Argument(procArgs.ExportRootPath));
					jobRef.AddArgument(PreProcessorConstants.ExportRelativePathArgName, new ProcMessageLib.Argument(procArgs.ExportRelativePath));
					jobRef.AddArgument(PreProcessorConstants.ExportFileNameArgName, new ProcMessageLib.Argument(procArgs.ExportFileName));
					break;
				// The export job receives both the import pair and all export values, matching the
				// placeholders CreateExportJob declared.
				case ProcMessageLib.JobType.EXPORT:
					try
					{
						jobRef.DataLinks = new List<string>();
						//RELEASE-657
						jobRef.AddArgument(PreProcessorConstants.FilePathArgName, new ProcMessageLib.Argument(procArgs.Path));
						jobRef.AddArgument(PreProcessorConstants.DataPluginArgName, new ProcMessageLib.Argument(procArgs.DataPlugin));
						jobRef.AddArgument(PreProcessorConstants.ExportRootPathArgName, new ProcMessageLib.Argument(procArgs.ExportRootPath));
						jobRef.AddArgument(PreProcessorConstants.ExportRelativePathArgName, new ProcMessageLib.Argument(procArgs.ExportRelativePath));
						jobRef.AddArgument(PreProcessorConstants.ExportFileNameArgName, new ProcMessageLib.Argument(procArgs.ExportFileName));
						jobRef.AddArgument(PreProcessorConstants.ExportConflictStrategyArgName, new ProcMessageLib.Argument(procArgs.ExportConflictStrategy));
					}
					catch (Exception e)
					{
						throw new ProcessingException("PatchJobArguments", "ExportJob patching arguments failed.", e.Message, e);
					}
					break;
				default:
					throw new ProcessingException("PatchJobArguments", "Unsupported job type while patching job arguments.", "Unknown Job Type: " + jobRef.Type.ToString(), null);
			}
		}

		/// <summary>
		/// Stores the file view id as text (for example 42 becomes "42") and seeds ProcessingStatus
		/// with "FAILURE" as its starting value.
		/// </summary>
		public static void AddDynamicArgumentsToBatch(ProcMessageLib.BatchRef batchRef, ProcMessageLib.ProcessingArguments procArgs)
		{
			batchRef.AddArgument(PreProcessorConstants.Batch_Result_Argument_FileViewID, new ProcMessageLib.Argument(procArgs.FileViewId.ToString()));
			batchRef.AddArgument("ProcessingStatus", new ProcMessageLib.Argument("FAILURE"));	//default argument
		}
	}
}
