/*
 * Holds names the preprocessor shares across its parts: folder and file names of the job layout,
 * job and adaptor names, the argument keys that job builders and per-file patching must agree on,
 * and the export conflict strategy codes.
 */
namespace NationalInstruments.TDM.DataFinder.SharedObjects
{
	/// <summary>
	/// Provides general constants for the PreProcessor plugin.
	/// </summary>
	public class PreProcessorConstants
	{
		#region Source-Data Export-Actions
		//export action type: error if file exists; application default
		public const uint ExportConflictStrategy_Error = 0;
		//export action type: only export if file doesn't exist
		public const uint ExportConflictStrategy_Resolve = 1;
		//export action type: simply replace existing file with new file
		public const uint ExportConflictStrategy_Replace = 2;
		//export action type: rename existing file (attach last-modification-time to filename)
		public const uint ExportConflictStrategy_RenameExisting = 3;
		#endregion

		#region package & configuration files, chain steps
		public const string EnvironmentName = "Data Preprocessor";
		/// <summary>
		/// Root folder built under the destination path; the four job folders sit inside it, for
		/// example Processing/LoadDataJob.
		/// </summary>
		public const string ProcessingDir = "Processing";
		public const string LoadDataJobDir = "LoadDataJob";
		public const string StatCalcJobDir = "StatCalcJob";
		public const string VnVJobDir = "VnVJob";
		public const string ExportJobDir = "ExportJob";
		/// <summary>
		/// Written by the package into StatCalcJob and read back as the statistics job's arguments.
		/// </summary>
		public const string StatCalcStepFileName = "StatCalc.json";
		/// <summary>
		/// A job folder counts as valid when it holds either of these two main script names.
		/// </summary>
		public const string MainVBSJobFileName = "Main.vbsp";
		public const string MainVBCJobFileName = "Main.vbcp";
		public const string BatchResult_Argument_ExportedFile = "ExportedFile";
		/// <summary>
		/// Key under which AddDynamicArgumentsToBatch stores the file view id.
		/// </summary>
		public const string Batch_Result_Argument_FileViewID = "FileViewID";
		public const string Batch_Result_Argument_TDMMiniDump = "TDMMiniDump";
		public const string Batch_Result_Argument_ErrorLog = "ErrorLog";
		public const string Batch_Result_Argument_WarningLog = "WarningLog";

	    public const string NI_Raw_Data_Origin_Export_DataPlugin = "NI_Raw_Data_Origin~Export_DataPlugin";
	    public const string NI_Raw_Data_Origin_Export_FileName = "NI_Raw_Data_Origin~Export_FileName";
	    public const string NI_Raw_Data_Origin_Export_FilePath = "NI_Raw_Data_Origin~Export_FilePath";
	    public const string NI_Raw_Data_Origin_Export_ModifyTimeAtProcessing = "NI_Raw_Data_Origin~Export_ModifyTimeAtProcessing";
	    public const string NI_Raw_Data_Origin_Export_RootPath = "NI_Raw_Data_Origin~Export_RootPath";
        /// <summary>
        /// Same name as the literal the package copies from its temporary folder into the
        /// Processing folder.
        /// </summary>
        public const string ConfigurationFile = "Configuration.json";

		/// <summary>
		/// Adaptor type given to every JobRef that PreProcessorConfig builds.
		/// </summary>
		public const string ProcessingAdaptorType = "DIAdemNodeWorkerAdaptor";
		/// <summary>
		/// Job names also appear as labels in the missing-file error messages.
		/// </summary>
		public const string LoadDataJobName = "LoadData";
		public const string StatCalcJobName = "StatisticsCalculation";
		public const string VnvJobName = "VnV";
		public const string ExportJobName = "Export";

		//RELEASE-657 dynamic jobs arguments which need to be added 
		public const string FilePathArgName = "ImportFilePath";
		/// <summary>
		/// Import keys: declared empty by the load and export builders and filled for each file.
		/// </summary>
		public const string DataPluginArgName = "ImportDataPlugin";

		//RELEASE-3260 additional arguments to en/disable LoadDataJob steps
		public const string PropNameMappingStepArgName = "PropertyNameMappingEnabled";
		/// <summary>
		/// Each load step has a flag key taking "true" or "false" and a file key taking the step's
		/// file name or an empty string.
		/// </summary>
		public const string PropNameMappingStepCfgFileName = "PropertyNameMappingCfgFile";
		public const string PropValueMappingStepArgName = "PropertyValueMappingEnabled";
		public const string PropValueMappingStepCfgFileName = "PropertyValueMappingCfgFile";
		public const string UnitConvStepArgName = "UnitConversionEnabled";
		public const string UnitConvStepCfgFileName = "UnitConversionCfgFile";

		/// <summary>
		/// Export keys are shared by the VnV and export jobs; the VnV job uses only root path,
		/// relative path and file name.
		/// </summary>
		public const string ExportRootPathArgName = "ExportRootPath";
		public const string ExportRelativePathArgName = "ExportRelativePath";
		public const string ExportFileNameArgName = "ExportFileName";
		public const string ExportDataPluginArgName = "ExportDataPlugin";
		/// <summary>
		/// Takes one of the ExportConflictStrategy codes defined above.
		/// </summary>
		public const string ExportConflictStrategyArgName = "ExportConflictStrategy";

		public const string ProcessingBatchName = "Data Preprocessor Batch";
		#endregion
	}
}
