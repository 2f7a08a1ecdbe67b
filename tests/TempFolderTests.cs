using System;
using System.IO;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Tests
{
    /// <summary>
    /// Gives each test a fresh temporary folder and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected TempFolderTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes the text to a new file in the folder and returns its path.
        /// </summary>
        protected string WriteFile(string text)
        {
            string path = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
