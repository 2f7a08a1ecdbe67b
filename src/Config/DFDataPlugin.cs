/*
 * Describes one data plugin. New instances are activated, unprotected, of type Vbs and have no
 * names, version or file extensions.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFDataPlugin
    {
        public DFDataPlugin()
        {
            Name = String.Empty;
            Description = String.Empty;
            Version = String.Empty;
            IsDocumentPlugin = false;
            Activated = true;
            Protected = false;
            Type = DataPluginType.Vbs;
            FileExtensions = new List<string>();
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }


        public bool IsDocumentPlugin { get; set; }

        public bool Activated { get; set; }

        public bool Protected { get; set; }

        /// <summary>
        /// Each member has an explicit number, so reordering the members does not change the number
        /// stored for any plugin type.
        /// </summary>
        public enum DataPluginType
        {
            Vbs = 0,
            VbCrypt = 1,
            Cpp = 2,
            LabVIEW = 3,
            Python = 4,
            PythonCrypt = 5
        }
        public DataPluginType Type { get; set; }

        /// <summary>
        /// Holds extensions as plain strings; DFFileExtension keeps its own list of plugin names
        /// for the reverse lookup.
        /// </summary>
        public List<string> FileExtensions { get; set; }


        
    }
}
