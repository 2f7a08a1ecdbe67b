using System;
using NationalInstruments.TDM.DataFinder.SharedObjects.Config;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Example
{
    /// <summary>
    /// Prints the instance type, name and version of the server configuration file named on the
    /// command line and, where it has an adaptor, the adaptor's legacy configuration stream.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <configuration.json>");
                return 2;
            }

            ConfigBase config = ConfigBase.NewFromJsonFile(args[0]);
            Console.WriteLine("Instance type: {0}", config.InstanceType);
            Console.WriteLine("Instance name: {0}", config.InstanceName);
            Console.WriteLine("Version: {0}.{1}.{2}", config.VersionMajor, config.VersionMinor, config.VersionUpdate);

            DFAdaptor adaptor = (config as ConfigDFSE)?.Adaptor ?? (config as ConfigDPP)?.Adaptor;
            if (adaptor != null)
            {
                Console.WriteLine("Adaptor: {0}", adaptor.AdaptorType);
                Console.WriteLine(adaptor.GetLegacyAdaptorConfigurationStream(config.EnvironmentId));
            }

            return 0;
        }
    }
}
