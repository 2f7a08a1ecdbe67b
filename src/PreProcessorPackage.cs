/*
 * Opens a zipped preprocessing package into a temporary folder beside the zip, checks its MD5 and
 * lays out the job folders that a chain run needs. The constructor expands the zip, reads and
 * removes package.md5, hashes the remaining folder and loads the config; any failure cleans up and
 * rethrows. InitializePreProcessingChain then requires matching hashes and rebuilds
 * destination/Processing with the four job folders. It copies main scripts from the assembly's
 * folder and enabled step files from the package, and writes the statistics arguments. Dispose or
 * CleanUp removes the temporary folder.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using NationalInstruments.TDM.Processing.Utils;
using Md5Util = NationalInstruments.TDM.Processing.Utils.Utils.Md5Util;
using ProcMessageLib = NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects
{
	public class PreProcessorPackage : IDisposable
	{
		private string _packageFilePath = string.Empty;	//full path to package zip file
		private string _tmpDir = string.Empty;			//temporary package directory
		/// <summary>
		/// Hash text read from package.md5; it stays empty when the package has none, which later
		/// fails the chain check.
		/// </summary>
		private string _md5FromPackage = string.Empty;
		/// <summary>
		/// Hash computed over the expanded folder after package.md5 has been removed.
		/// </summary>
		private string _md5Computed = string.Empty;
		private PreProcessorConfig _config;
		public PreProcessorConfig Config
		{
			get
			{
				return _config; 
			}
		}

		public string TempDir
		{
			get
			{
				return _tmpDir;
			}
		}

		/// <summary>
		/// If expansion or config loading throws, CleanUp runs before the rethrow, so a failed
		/// package leaves no temporary folder behind.
		/// </summary>
		public PreProcessorPackage(string packageFilePath)
		{
			_packageFilePath = packageFilePath;
			try
			{
				InitPackage();
			}
			catch
			{
				CleanUp();
				throw;
			}
		}

		/// <summary>
		/// Guards Dispose so the temporary folder is deleted only once.
		/// </summary>
		private bool _disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path deletes anything; a call with false does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (!_disposed)
				{
					DeleteDir(_tmpDir);
					_disposed = true;
				}
			}
		}

		public void InitPackage()
		{
			// A new GUID name in the zip's directory keeps packages from sharing a temporary
			// folder; for example, pkgs/a.zip expands into pkgs/<guid>.
			_tmpDir = Path.Combine(Path.GetDirectoryName(_packageFilePath), Guid.NewGuid().ToString("D"));
			// Only a zero return counts as expanded; otherwise no hashes or config are loaded.
			if (NationalInstruments.TDM.Processing.Utils.Utils.ZipContainer.ExpandPackage(_packageFilePath, _tmpDir) == 0)
			{ 
				string md5FilePath = Path.Combine(_tmpDir, "package.md5");
				if (File.Exists(md5FilePath))
				{
					_md5FromPackage = File.ReadAllText(md5FilePath);
					// The md5 file is deleted before hashing, so the computed hash covers the
					// package content and not the stored hash itself.
					File.Delete(md5FilePath);
					_md5Computed = Md5Util.GetMd5HashOfFolder(_tmpDir, "<package-hash-key>");
				}
				_config = PreProcessorConfig.NewFromJson(_tmpDir);
			}
		}
		/// <summary>
		/// Resets all package state, leaving no folder, config or hashes;
		/// InitializePreProcessingChain also calls it on failure.
		/// </summary>
		public void CleanUp()
		{
			DeleteDir(_tmpDir);
			_tmpDir = string.Empty;
			_config = null;
			_md5FromPackage = string.Empty;
			_md5Computed = string.Empty;
		}

		/// <summary>
		/// Best-effort recursive delete: attributes are reset to Normal first so that read-only or
		/// hidden entries do not block Directory.Delete. Any exception is swallowed, so this method
		/// does not throw from cleanup paths.
		/// </summary>
		private void DeleteDir(string path)
		{
			try
			{
				if (Directory.Exists(path))
				{
					//remove hidden/readonly attributes from all files & folders for full folder delete and all subfolders as well
					foreach (string file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
					{
						File.SetAttributes(file, FileAttributes.Normal);
					}
					foreach (string subdir in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
					{
						DirectoryInfo diSubdir = new DirectoryInfo(subdir);
						diSubdir.Attributes = FileAttributes.Normal;
					}
					Directory.Delete(path, true);   //delete subfolders as well
				}
			}
			catch (Exception)
			{
				//do nothing for cannot access because access is denied because LoadDataJob may not LoadData
			}
		}

		/// <summary>
		/// Maps a job type to destination/Processing/&lt;job folder&gt;; for example, VNV with
		/// destination "out" gives out/Processing/VnVJob. CUSTOM and other types throw.
		/// </summary>
		public string GetJobPath(string destinationPath, ProcMessageLib.JobType type)
		{
			// RELEASE-594/610
			string processingPath = Path.Combine(destinationPath, "Processing");
			switch (type)
			{
				case ProcMessageLib.JobType.LOADED:
					return Path.Combine(processingPath, PreProcessorConstants.LoadDataJobDir);
				case ProcMessageLib.JobType.STATCALC:
					return Path.Combine(processingPath, PreProcessorConstants.StatCalcJobDir);
				case ProcMessageLib.JobType.VNV:
					return Path.Combine(processingPath, PreProcessorConstants.VnVJobDir);
				case ProcMessageLib.JobType.EXPORT:
					return Path.Combine(processingPath, PreProcessorConstants.ExportJobDir);
				default:
					throw new Exception($"Invalid jobtype! Could not deliver jobfolder for unhadled JobType {type.ToString()}.");
			}
		}

		public void InitializePreProcessingChain(string destinationPath)
		{
			string processingPath = Path.Combine(destinationPath, PreProcessorConstants.ProcessingDir);

			try
			{
				//check whether the computed MD5 1. exist and 2. are same as MD5 from package
				if (string.IsNullOrWhiteSpace(_md5FromPackage) || string.IsNullOrWhiteSpace(_md5Computed) || !Md5Util.CompareMd5Hashes(_md5FromPackage, _md5Computed))
				{
					// A missing hash file, an empty hash or a mismatch stops the chain before any
					// folder is touched.
					throw new Exception("Invalid package! MD5 checksum is invalid.");
				}

				// RELEASE-594/610 (try to use specialized job folders)
				string loadDataJobPath = GetJobPath(destinationPath, ProcMessageLib.JobType.LOADED);
				string statCalcJobPath = GetJobPath(destinationPath, ProcMessageLib.JobType.STATCALC);
				string vnvJobPath = GetJobPath(destinationPath, ProcMessageLib.JobType.VNV);
				string exportJobPath = GetJobPath(destinationPath, ProcMessageLib.JobType.EXPORT);

				//clean folders from former executions
				DeleteDir(processingPath);

				//create folders for files and the added scripts
				Directory.CreateDirectory(processingPath);
				// After the delete above, these folders start empty, so the non-overwriting
				// File.Copy calls below do not collide with files from a prior run.
				Directory.CreateDirectory(loadDataJobPath);
				Directory.CreateDirectory(statCalcJobPath);
				Directory.CreateDirectory(vnvJobPath);
				Directory.CreateDirectory(exportJobPath);

				// Main scripts come from the Processing folder next to the running assembly, not
				// from the package; the VnV folder gets only the configured VnV script copied
				// below.
				CopyJobFile(loadDataJobPath, PreProcessorConstants.LoadDataJobDir);
				CopyJobFile(statCalcJobPath, PreProcessorConstants.StatCalcJobDir);
				CopyJobFile(exportJobPath, PreProcessorConstants.ExportJobDir);
				
				//copy configuration file
				File.Copy(Path.Combine(_tmpDir, "Configuration.json"), Path.Combine(processingPath, "Configuration.json"));

				//Step2: LoadDataJob	: NameMapping
				if (_config.NameMappingEnable)
				{
					// An enabled step needs both a non-blank file name and that file in the
					// package; either gap throws, and the catch below rolls back.
					if (string.IsNullOrWhiteSpace(_config.NameMappingConfigFileName))
					{
						throw new Exception("Invalid package! Filename for property name mapping missing.");
					}
					// CombineInsideFolder rejects names that resolve outside the folder, such as
					// "../other.json".
					string nameMappingSource = CombineInsideFolder(_tmpDir, _config.NameMappingConfigFileName);
					string nameMappingTarget = CombineInsideFolder(loadDataJobPath, _config.NameMappingConfigFileName);
					if (!File.Exists(nameMappingSource))
					{
						throw new Exception("Invalid package! File for property name mapping missing.");
					}
					File.Copy(nameMappingSource, nameMappingTarget);
				}

				//Step2: LoadDataJob	: ValueMapping
				if (_config.ValueMappingEnable)
				{
					if (string.IsNullOrWhiteSpace(_config.ValueMappingConfigFileName))
					{
						throw new Exception("Invalid package! Filename for property value mapping is empty.");
					}
					string valueMappingSource = CombineInsideFolder(_tmpDir, _config.ValueMappingConfigFileName);
					string valueMappingTarget = CombineInsideFolder(loadDataJobPath, _config.ValueMappingConfigFileName);
					if (!File.Exists(valueMappingSource))
					{
						throw new Exception("Invalid package!  File for property value mapping missing.");
					}
					File.Copy(valueMappingSource, valueMappingTarget);
				}

				//Step2: LoadDataJob	: UnitConversion
				if (_config.UnitConversionEnable)
				{
					if (string.IsNullOrWhiteSpace(_config.UnitConversionConfigFileName))
					{
						throw new Exception("Invalid package! Filename for unit conversion is empty.");
					}
					string unitConversionSource = CombineInsideFolder(_tmpDir, _config.UnitConversionConfigFileName);
					string unitConversionTarget = CombineInsideFolder(loadDataJobPath, _config.UnitConversionConfigFileName);
					if (!File.Exists(unitConversionSource))
					{
						throw new Exception("Invalid package! File for unit conversion missing.");
					}
					File.Copy(unitConversionSource, unitConversionTarget);
				}
				
				//StatJobArguments //RELEASE-594/610
				if (_config.Statistics.Enable)
				{
					// Enabled statistics write the configured arguments, and disabled ones write
					// an empty collection, so in both cases StatCalc.json exists for
					// CreateStatJob.
					File.WriteAllText(Path.Combine(statCalcJobPath, PreProcessorConstants.StatCalcStepFileName), _config.Statistics.Arguments.SerializeToJson(), Encoding.UTF8);
				}
				else
				{
					//step should be disabled --> empty dictionary
					ProcMessageLib.ArgumentCollection statArgs = new ProcMessageLib.ArgumentCollection();
					File.WriteAllText(Path.Combine(statCalcJobPath, PreProcessorConstants.StatCalcStepFileName), statArgs.SerializeToJson(), Encoding.UTF8);
				}
				
				//Step4: VnV			: VnV Script --> VnVScript (highly customizable)
				if (_config.VandVEnable)
				{
					// Unlike the load-data copies, the VnV copy overwrites an existing target.
					if (string.IsNullOrWhiteSpace(_config.VandVScriptFileName))
					{
						throw new Exception("Invalid package! Filename for VnV is empty.");
					}
					string vnvSource = CombineInsideFolder(_tmpDir, _config.VandVScriptFileName);
					string vnvTarget = CombineInsideFolder(vnvJobPath, _config.VandVScriptFileName);
					if (!File.Exists(vnvSource))
					{
						throw new Exception("Invalid package! File for VnV missing.");
					}
					// RELEASE-594/610
					File.Copy(vnvSource, vnvTarget, true);
				}
			}
			catch (Exception)
			{
				// On any failure, removes the half-built Processing folder and the package's
				// temporary folder and state before rethrowing; with the hashes now empty, a later
				// call fails the MD5 check.
				DeleteDir(processingPath);
				CleanUp();

				throw;
			}
		}

		/// <summary>
		/// Resolves fileName under folder and throws unless the result stays inside it. A trailing
		/// separator is added first so a sibling such as pkgX is not accepted as inside pkg. For
		/// example, folder pkg with "sub/a.json" passes and "../a.json" throws; the prefix test
		/// ignores case.
		/// </summary>
		private static string CombineInsideFolder(string folder, string fileName)
		{
			string basePath = Path.GetFullPath(folder);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new Exception("Invalid package! File name '" + fileName + "' points outside of its folder.");
			}
			return fullPath;
		}

		//RELEASE-901: simple copy to get rid of reference to DataFinder-Plug-In
		private static void CopyJobFile(string JobPath, string FolderName)
		{
			// Either script variant may be present, and both are copied when both exist; finding
			// neither throws.
			string currExecDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);            
            string vbcFilePath = Path.Combine(currExecDir, PreProcessorConstants.ProcessingDir, FolderName, PreProcessorConstants.MainVBCJobFileName);
			string vbsFilePath = Path.Combine(currExecDir, PreProcessorConstants.ProcessingDir, FolderName, PreProcessorConstants.MainVBSJobFileName);

			bool exist = false;

			if (File.Exists(vbcFilePath))
			{
				File.Copy(vbcFilePath, Path.Combine(JobPath, PreProcessorConstants.MainVBCJobFileName));
				exist = true;
			}
			if (File.Exists(vbsFilePath))
			{
				File.Copy(vbsFilePath, Path.Combine(JobPath, PreProcessorConstants.MainVBSJobFileName));
				exist = true;
			}

			if (!exist)
			{
				throw new Exception("Invalid package! Main script file for " + FolderName + " not found.");
			}
		}
	}
}
