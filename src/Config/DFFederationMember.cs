/*
 * Federation membership settings for an instance: disabled by default, with empty server
 * parameters and no joined federations.
 */
using System;
using System.Collections.Generic;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class DFFederationMember
    {
        public DFFederationMember()
        {
            Enabled = false;
            ServerParameters = String.Empty;
            JoinedFederations = new List<NamingServiceInfo>();
        }

        public bool Enabled { get; set; }

        public string ServerParameters { get; set; }

        public List<NamingServiceInfo> JoinedFederations { get; set; }

        /// <summary>
        /// One joined federation, stored as a name and a CORBA string that both default to empty.
        /// </summary>
        public class NamingServiceInfo
        {
            public NamingServiceInfo()
            {
                Name = string.Empty;
                CorbaString = string.Empty;
            }

            public string Name { get; set; }

            public string CorbaString { get; set; }
        }
    }
}
