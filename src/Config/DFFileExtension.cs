/*
 * Maps one file extension to the names of data plugins, stored as strings.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFFileExtension
    {
        public DFFileExtension()
        {
            Extension = String.Empty;
            DataPluginNames = new List<string>();
        }

        public string Extension { get; set; }

        public List<string> DataPluginNames { get; set; }

    }
}
