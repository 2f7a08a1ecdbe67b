/*
 * Configuration for a federation instance: common ConfigBase fields, default version 20.1.0, a new
 * EnvironmentId and one FEDFederationServer section.
 */
using System;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    public class ConfigFED : ConfigBase
    {
        public ConfigFED()
        {
            InstanceType = TDMServerInstanceType.DataFiner_Federation;
            EnvironmentId = Guid.NewGuid();
            InstanceName = string.Empty;
            VersionMajor = 20;
            VersionMinor = 1;
            VersionUpdate = 0;
            FederationServer = new FEDFederationServer();
            LegacyCrypticDirName = string.Empty;
        }

        public FEDFederationServer FederationServer { get; set; }

        public string LegacyCrypticDirName { get; set; }
    }
}
