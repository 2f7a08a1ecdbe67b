// Stand-in for the outside processing library: time conversion, packages, checksums and files.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace NationalInstruments.TDM.Processing.Utils.Utils
{
    /// <summary>
    /// Converts between DateTime and the server's time: whole seconds since 1970-01-01 UTC.
    /// </summary>
    public static class TimeConverter
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A Local time is converted to UTC; an Unspecified one is taken as UTC.
        /// </summary>
        public static long GetUsiTimeSecondsFromDateTime(DateTime time)
        {
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
            return (long)Math.Floor((utc - _epoch).TotalSeconds);
        }

        public static DateTime GetDateTimeFromUsiTimeSeconds(long seconds)
        {
            return _epoch.AddSeconds(seconds);
        }
    }

    /// <summary>
    /// Expands zip packages.
    /// </summary>
    public static class ZipContainer
    {
        /// <summary>
        /// Returns 0 after extracting the package into the folder, 1 when the file is missing and 2
        /// when it is no zip.
        /// </summary>
        public static int ExpandPackage(string zipFile, string folder)
        {
            if (!File.Exists(zipFile))
            {
                return 1;
            }

            try
            {
                ZipFile.ExtractToDirectory(zipFile, folder);
                return 0;
            }
            catch (InvalidDataException)
            {
                FolderUtil.DeleteDirRecursive(folder);
                return 2;
            }
        }
    }

    /// <summary>
    /// Checksums over the files of a folder.
    /// </summary>
    public static class Md5Util
    {
        /// <summary>
        /// MD5 over each file's relative path ('/' separated) and content, in ordinal order of the
        /// paths, then the key; as lowercase hex.
        /// </summary>
        public static string GetMd5HashOfFolder(string folder, string key)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var files = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'))
                .OrderBy(f => f, StringComparer.Ordinal);

            using (var md5 = MD5.Create())
            {
                foreach (string relativePath in files)
                {
                    byte[] name = Encoding.UTF8.GetBytes(relativePath);
                    md5.TransformBlock(name, 0, name.Length, null, 0);
                    byte[] content = File.ReadAllBytes(root + relativePath);
                    md5.TransformBlock(content, 0, content.Length, null, 0);
                }
                byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
                md5.TransformFinalBlock(keyBytes, 0, keyBytes.Length);
                return string.Concat(md5.Hash.Select(b => b.ToString("x2")));
            }
        }

        public static bool CompareMd5Hashes(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class FolderUtil
    {
        /// <summary>
        /// Deletes the folder with all in it; does nothing for a blank path or a missing folder.
        /// </summary>
        public static void DeleteDirRecursive(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    public static class EmbeddedResource
    {
        /// <summary>
        /// Writes an embedded resource of the assembly to a file.
        /// </summary>
        public static void WriteToDisk(Assembly assembly, string resourceName, string filePath)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(string.Format("Embedded resource '{0}' is missing.", resourceName));
                }

                using (FileStream file = File.Create(filePath))
                {
                    stream.CopyTo(file);
                }
            }
        }
    }
}
