namespace NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor
{
    /// <summary>
    /// These values are matched by name or number against the processing jobs and the package
    /// files. Changing one here breaks jobs or packages that use the old value.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The first name is used for packages that users create; the second is used for the
        /// default package.
        /// </summary>
        public const string DataPreprocessorPackageFileName = "package.pak";
        public const string DataPreprocessorDefaultPackageFileName = "Default.DPP";

        /// <summary>
        /// Numeric conflict strategies for export. They travel as int through
        /// ProcessingArguments.ExportConflictStrategy, so they must stay small. The export job
        /// template starts with 0 (Error) until each file supplies its own value.
        /// </summary>
        public const uint ExportConflictStrategy_Error = 0;
        public const uint ExportConflictStrategy_Resolve = 1;
        public const uint ExportConflictStrategy_Replace = 2;
        public const uint ExportConflictStrategy_RenameExisting = 3;

        public const string EnvironmentName = "Data Preprocessor";
        /// <summary>
        /// Root folder that InitializePreProcessingChain creates under the destination. Each job
        /// gets a subfolder inside it.
        /// </summary>
        public const string ProcessingDir = "Processing";
        public const string LoadDataJobDir = "LoadDataJob";
        public const string StatCalcJobDir = "StatCalcJob";
        public const string VnVJobDir = "VnVJob";
        public const string ExportJobDir = "ExportJob";

        /// <summary>
        /// These are manifest resource names: the default namespace plus the folder path plus the
        /// file name. Moving or renaming Processing/&lt;Job&gt;/Main.vbcp changes the name, and
        /// CheckEmbeddedResource then throws.
        /// </summary>
        public const string EmbeddedResourceExportJobName = "NationalInstruments.TDM.DataFinder.SharedObjects.Processing.ExportJob.Main.vbcp";
        public const string EmbeddedResourceStatCalcJobName = "NationalInstruments.TDM.DataFinder.SharedObjects.Processing.StatCalcJob.Main.vbcp";
        public const string EmbeddedResourceLoadDataJobName = "NationalInstruments.TDM.DataFinder.SharedObjects.Processing.LoadDataJob.Main.vbcp";

        /// <summary>
        /// File in the StatCalcJob folder. It holds the statistics arguments as JSON and is always
        /// written, even when it is empty.
        /// </summary>
        public const string StatCalcStepFileName = "StatCalc.json";

        public const string MainVBSJobFileName = "Main.vbsp";
        public const string MainVBCJobFileName = "Main.vbcp";


        /*
         * Argument Ids of batch result beneath:
         */

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the created exported file.
        /// </summary>
        public const string Batch_Result_Argument_ExportedFile = "ExportedFile";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the filview ID of the imported file.
        /// </summary>
        public const string Batch_Result_Argument_FileViewID = "FileViewID";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for a path to an zip containing the discovered mini dump.
        /// </summary>
        public const string Batch_Result_Argument_TDMMiniDump = "TDMMiniDump";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for a path to an zip containing the error log.
        /// </summary>
        public const string Batch_Result_Argument_ErrorLog = "ErrorLog";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for a path to an zip containing the warning log.
        /// </summary>
        public const string Batch_Result_Argument_WarningLog = "WarningLog";

        /*
         * Argument Ids beneath are defined in the annotation section of the processing pipeline 
         * and read back in after each job. The annotation sections are defined in the main.vbs/vbp jobs 
         * and copied to the job instance configuration. The values for these argument ids are stored then in 
         * the package config and read out in generated data preprocessing batch  by the 
         * VI DataPreprocessingJobCfg.AddResutlToPackageConfig.vi
         */

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the new data plugin of the exported file.
        /// </summary>
        public const string NI_Raw_Data_Origin_Export_DataPlugin = "NI_Raw_Data_Origin~Export_DataPlugin";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the file name of the exported file.
        /// </summary>
        public const string NI_Raw_Data_Origin_Export_FileName = "NI_Raw_Data_Origin~Export_FileName";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the full path of the exported file.
        /// </summary>
        public const string NI_Raw_Data_Origin_Export_FilePath = "NI_Raw_Data_Origin~Export_FilePath";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the modify timestamp of the source file, right after processing.
        /// </summary>
        public const string NI_Raw_Data_Origin_Export_ModifyTimeAtProcessing = "NI_Raw_Data_Origin~Export_ModifyTimeAtProcessing";

        /// <summary>
        /// In ProcessingBatchResult referenced argument ID for the root path of the exported file.
        /// </summary>
        public const string NI_Raw_Data_Origin_Export_RootPath = "NI_Raw_Data_Origin~Export_RootPath";

        /// <summary>
        /// The master config at the root of the extracted package. It is copied unchanged into the
        /// Processing folder.
        /// </summary>
        public const string ConfigurationFile = "Configuration.json";

        public const string ProcessingAdaptorType = "DIAdemNodeWorkerAdaptor";

        /// <summary>
        /// Job names used in JobRef.Name and in error messages.
        /// </summary>
        public const string LoadDataJobName = "LoadData";
        public const string StatCalcJobName = "StatisticsCalculation";
        public const string VnvJobName = "VnV";
        public const string ExportJobName = "Export";

        // used by load step in main job
        public const string FilePathArgName = "ImportFilePath";
        /// <summary>
        /// Both load and export use FilePathArgName and this name. They are empty in the template
        /// and filled per file by AddDynamicArgumentsToJob.
        /// </summary>
        public const string DataPluginArgName = "ImportDataPlugin";

        // used by object mapping and unit conversion step
        public const string PropNameMappingStepArgName = "PropertyNameMappingEnabled";
        public const string PropNameMappingStepCfgFileName = "PropertyNameMappingCfgFile";
        public const string PropValueMappingStepArgName = "PropertyValueMappingEnabled";
        public const string PropValueMappingStepCfgFileName = "PropertyValueMappingCfgFile";
        public const string UnitConvStepArgName = "UnitConversionEnabled";
        public const string UnitConvStepCfgFileName = "UnitConversionCfgFile";

        // used by v&v step
        public const string ExportRootPathArgName = "ExportRootPath";
        public const string ExportRelativePathArgName = "ExportRelativePath";
        public const string ExportFileNameArgName = "ExportFileName";

        // used by export step
        public const string ExportDataPluginArgName = "ExportDataPlugin";
        public const string ExportConflictStrategyArgName = "ExportConflictStrategy";
        public const string ExportBinaryStrategyArgName = "ExportBinaryStrategy";
        public const string ExportCompressedHeaderArgName = "ExportCompressedHeader";

        public const string ProcessingBatchName = "Data Preprocessor Batch";
    }
}
