/*
 * Holds security settings as an on/off switch plus a list of user or group entries, each pairing a
 * name and identifier with a search-and-browse flag; new instances start disabled.
 */
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Configuration settings for security. Governs access control for the DataFinder system.
    /// </summary>
    public class DFSecurity
    {
        public DFSecurity()
        {
            Enabled = false;
            // The list starts empty rather than null, so entries can be added directly after
            // construction.
            AccessControlList = new List<AccessControlItem>();
        }

        public bool Enabled { get; set; }
        public List<AccessControlItem> AccessControlList { get; set; }

        public class AccessControlItem
        {
            public AccessControlItem()
            {
                UserOrGroup = string.Empty;
                Sid = "S-1-0-0";
                // Search and browse stays denied for an entry unless it is set explicitly.
                SearchAndBrowse = false;
            }

            public string UserOrGroup { get; set; }
            public string Sid { get; set; }
            public bool SearchAndBrowse { get; set; }
        }
    }
}
