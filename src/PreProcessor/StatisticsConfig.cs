/*
 * Holds one named statistics setting with an on/off flag and an argument list, mapped to JSON by
 * Json.NET; the constructor creates Arguments so a new instance never starts with null.
 */
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.PreProcessor
{
    public class StatisticsConfig
    {
        [JsonProperty("Name")]
        public string Name;
        [JsonProperty("Enable")]
        public bool Enable;
        [JsonProperty("Arguments")]
        public ArgumentCollection Arguments { get; private set; }

        public StatisticsConfig()
        {
            Arguments = new ArgumentCollection();
        }
    }
}
