/*
 * Unpacks a preprocessing package archive into a temporary folder beside it and reads its MD5
 * checksum file and its PreProcessorConfig. It later lays out the Processing job folders under a
 * destination. The constructor expands the archive through InitPackage.
 * InitializePreProcessingChain then requires the stored and computed hashes to match before it
 * creates one folder per job, writes the embedded job files, and copies in the configuration and
 * the files that enabled steps need. A failure in either stage deletes what was created and clears
 * the loaded state, and Dispose removes the temporary folder.
 */
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils.Utils;
using System;
using System.IO;
using System.Reflection;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor
{
    public class PreProcessorPackage : IDisposable
    {
        private string _packageFilePath = string.Empty;
        private string _tmpDir = string.Empty;
        /// <summary>
        /// Hash read from package.md5. It stays empty when the archive has none, which later makes
        /// InitializePreProcessingChain reject the package.
        /// </summary>
        private string _md5FromPackage = string.Empty;
        private string _md5Computed = string.Empty;
        private PreProcessorConfig _config;
        private bool _disposed = false;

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
        /// If expansion throws, CleanUp deletes the partly expanded temp folder before the
        /// exception is rethrown.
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

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Deletes the temp folder at most once; the _disposed flag turns repeated Dispose calls
        /// into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                FolderUtil.DeleteDirRecursive(_tmpDir);
                _disposed = true;
            }
        }

        public void InitPackage()
        {
            // The temp folder is a sibling of the package file named by a new GUID, so several
            // packages from the same folder expand into separate folders.
            _tmpDir = Path.Combine(Path.GetDirectoryName(_packageFilePath), Guid.NewGuid().ToString("D"));
            // A non-zero result from ExpandPackage skips everything below without an exception,
            // leaving both hashes empty and Config null.
            if (ZipContainer.ExpandPackage(_packageFilePath, _tmpDir) == 0)
            {
                string md5PackageFile = Path.Combine(_tmpDir, "package.md5");
                if (File.Exists(md5PackageFile))
                {
                    _md5FromPackage = File.ReadAllText(md5PackageFile);
                    // The checksum file is deleted before hashing, so the computed folder hash
                    // does not include it.
                    File.Delete(md5PackageFile);
                    _md5Computed = Md5Util.GetMd5HashOfFolder(_tmpDir, "PACKAGE_HASH_KEY_PLACEHOLDER");
                }

                // The config is read from the expanded folder itself.
                _config = PreProcessorConfig.NewFromJson(this._tmpDir);
            }
        }

        /// <summary>
        /// Returns the object to its unloaded state. Afterwards Config is null and
        /// InitializePreProcessingChain fails its checksum test.
        /// </summary>
        public void CleanUp()
        {
            FolderUtil.DeleteDirRecursive(_tmpDir);
            _tmpDir = string.Empty;
            _config = null;
            _md5FromPackage = string.Empty;
            _md5Computed = string.Empty;
        }

        /// <summary>
        /// Maps a job type to destinationPath/Processing/&lt;job folder&gt;. Any type without a
        /// folder, such as AnalysisJob, throws.
        /// </summary>
        public string GetJobPath(string destinationPath, JobType type)
        {
            string processingPath = Path.Combine(
                destinationPath, 
                Constants.ProcessingDir);

            switch (type)
            {
                case JobType.LoadDataJob:
                    return Path.Combine(processingPath, Constants.LoadDataJobDir);
                case JobType.StatCalcJob:
                    return Path.Combine(processingPath, Constants.StatCalcJobDir);
                case JobType.VandVJob:
                    return Path.Combine(processingPath, Constants.VnVJobDir);
                case JobType.ExportJob:
                    return Path.Combine(processingPath, Constants.ExportJobDir);
                default:
                    throw new Exception(string.Format("Invalid jobtype! Could not deliver jobfolder for unhadled JobType {0}.", type.ToString()));
            }
        }

        public void InitializePreProcessingChain(string destinationPath)
        {
            string processingPath = Path.Combine(destinationPath, Constants.ProcessingDir);

            try
            {
                // Both hashes must be non-blank and must match, so a package without package.md5
                // is rejected here.
                if (string.IsNullOrWhiteSpace(_md5FromPackage) || string.IsNullOrWhiteSpace(_md5Computed) || !Md5Util.CompareMd5Hashes(_md5FromPackage, _md5Computed))
                {
                    throw new Exception("Invalid package! MD5 checksum is invalid.");
                }

                string loadDataJobPath = GetJobPath(destinationPath, JobType.LoadDataJob);
                string statCalcJobPath = GetJobPath(destinationPath, JobType.StatCalcJob);
                string vnvJobPath = GetJobPath(destinationPath, JobType.VandVJob);
                string exportJobPath = GetJobPath(destinationPath, JobType.ExportJob);

                // prepare preprocessing folders
                FolderUtil.DeleteDirRecursive(processingPath);
                // The delete just before this clears any earlier Processing tree, so the job
                // folders start empty and the plain File.Copy calls below find no existing
                // targets.
                Directory.CreateDirectory(processingPath);
                Directory.CreateDirectory(loadDataJobPath);
                Directory.CreateDirectory(statCalcJobPath);
                Directory.CreateDirectory(vnvJobPath);
                Directory.CreateDirectory(exportJobPath);
                
                // write embedded resource to disk
                CopyJobFile(loadDataJobPath, Constants.LoadDataJobDir, Constants.EmbeddedResourceLoadDataJobName);
                // Only the load, statistics and export jobs get embedded job files; the V&V folder
                // receives just the user script copied further down.
                CopyJobFile(statCalcJobPath, Constants.StatCalcJobDir, Constants.EmbeddedResourceStatCalcJobName);
                CopyJobFile(exportJobPath, Constants.ExportJobDir, Constants.EmbeddedResourceExportJobName);

                // copy the master config file
                File.Copy(
                    Path.Combine(_tmpDir, Constants.ConfigurationFile),
                    Path.Combine(processingPath, Constants.ConfigurationFile));

                // copy optional file objects

                // - name mapping
                if (_config.NameMappingEnable)
                {
                    if (string.IsNullOrWhiteSpace(_config.NameMappingConfigFileName))
                    {
                        throw new Exception("Invalid package! Filename for property name mapping missing.");
                    }
                    else if (!File.Exists(GetPathInFolder(_tmpDir, _config.NameMappingConfigFileName)))
                    {
                        throw new Exception("Invalid package! File for property name mapping missing.");
                    }
                    // The file is copied into the load job folder under the same relative name,
                    // which is where PreProcessorConfig.CreateLoadDataJob looks for it.
                    File.Copy(GetPathInFolder(_tmpDir, _config.NameMappingConfigFileName), GetPathInFolder(loadDataJobPath, _config.NameMappingConfigFileName));
                }

                // - value mapping
                if (_config.ValueMappingEnable)
                {
                    if (string.IsNullOrWhiteSpace(_config.ValueMappingConfigFileName))
                    {
                        throw new Exception("Invalid package! Filename for property value mapping is empty.");
                    }
                    else if (!File.Exists(GetPathInFolder(_tmpDir, _config.ValueMappingConfigFileName)))
                    {
                        throw new Exception("Invalid package!  File for property value mapping missing.");
                    }
                    File.Copy(GetPathInFolder(_tmpDir, _config.ValueMappingConfigFileName), GetPathInFolder(loadDataJobPath, _config.ValueMappingConfigFileName));
                }

                // - unit conversion
                if (_config.UnitConversionEnable)
                {
                    if (string.IsNullOrWhiteSpace(_config.UnitConversionConfigFileName))
                    {
                        throw new Exception("Invalid package! Filename for unit conversion is empty.");
                    }
                    else if (!File.Exists(GetPathInFolder(_tmpDir, _config.UnitConversionConfigFileName)))
                    {
                        throw new Exception("Invalid package! File for unit conversion missing.");
                    }
                    File.Copy(GetPathInFolder(_tmpDir, _config.UnitConversionConfigFileName), GetPathInFolder(loadDataJobPath, _config.UnitConversionConfigFileName));
                }

                // - statistics
                if (_config.Statistics.Enable)
                {
                    // StatCalc.json is written in both branches, holding either the configured
                    // arguments or an empty collection, because CreateStatJob refuses to build the
                    // job when the file is missing.
                    File.WriteAllText(Path.Combine(statCalcJobPath, Constants.StatCalcStepFileName),
                                      _config.Statistics.Arguments.SerializeToJson(),
                                      System.Text.Encoding.UTF8);
                }
                else
                {
                    var arguments = new ArgumentCollection();
                    File.WriteAllText(Path.Combine(statCalcJobPath, Constants.StatCalcStepFileName), arguments.SerializeToJson(), System.Text.Encoding.UTF8);
                }

                // - v&v
                if (_config.VandVEnable)
                {
                    if (string.IsNullOrWhiteSpace(_config.VandVScriptFileName))
                    {
                        throw new Exception("Invalid package! Filename for VnV is empty.");
                    }
                    else if (!File.Exists(GetPathInFolder(_tmpDir, _config.VandVScriptFileName)))
                    {
                        throw new Exception("Invalid package! File for VnV missing.");
                    }
                    // Unlike the other copies, this one overwrites an existing target file.
                    File.Copy(GetPathInFolder(_tmpDir, _config.VandVScriptFileName), GetPathInFolder(vnvJobPath, _config.VandVScriptFileName), true);
                }
            }
            catch (Exception)
            {
                // On any failure, both the half-built Processing tree and the temp folder are
                // removed and the config is cleared. This instance cannot prepare another chain
                // and the package must be opened again.
                FolderUtil.DeleteDirRecursive(processingPath);
                this.CleanUp();
                throw;
            }
        }

        /// <summary>
        /// Resolves fileName against baseDir and rejects any result outside it. The check compares,
        /// case-insensitively, against the full base path with a trailing separator. For example,
        /// base "pkg" with "..\x.ini" resolves beside pkg and throws, while "sub\x.ini" passes. The
        /// trailing separator also stops a sibling folder such as "pkg2" from matching.
        /// </summary>
        private static string GetPathInFolder(string baseDir, string fileName)
        {
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Invalid package! File name '{0}' lies outside of its folder.", fileName));
            }
            return fullPath;
        }

        /// <summary>
        /// Writes the embedded .vbcp resource as Main.vbcp in jobPath. It also copies Main.vbsp
        /// from the Processing/&lt;jobFolderName&gt; folder next to the running assembly, but only
        /// if that file exists.
        /// </summary>
        private static void CopyJobFile(string jobPath, string jobFolderName, string embeddedResourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            var vbsjobFile = Path.Combine(
                Path.GetDirectoryName(asm.Location),
                Constants.ProcessingDir,
                jobFolderName,
                Constants.MainVBSJobFileName);

            var vbcjobFile = Path.Combine(jobPath, Constants.MainVBCJobFileName);

            // write embedded vbc-resource to disk
            EmbeddedResource.WriteToDisk(
                asm, 
                embeddedResourceName,
                vbcjobFile);

            // - optional vbs file
            if (File.Exists(vbsjobFile))
            {
                File.Copy(vbsjobFile, Path.Combine(jobPath, Constants.MainVBSJobFileName));
            }
        }
    }
}
