using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;


namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Represents TDM Server instance information for web client.
    /// </summary>
    public class DFInstanceInfoWebClient
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        [JsonConstructor]
        public DFInstanceInfoWebClient()
        {
        }

        /// <summary>
        /// Gets or sets the unique environment identifier.
        /// </summary>
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// Instance type
        /// </summary>
        public TDMServerInstanceType InstanceType { get; set; }

        /// <summary>
        /// Gets or sets a friendly name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The version major number
        /// </summary>
        public uint VersionMajor { get; set; }

        /// <summary>
        /// The version minor number
        /// </summary>
        public uint VersionMinor { get; set; }

        /// <summary>
        /// The version update number
        /// </summary>
        public uint VersionUpdate { get; set; }

        /// <summary>
        /// Server status
        /// </summary>
        public ServerStatus Status { get; set; }

        /// <summary>
        /// Automatically index search areas
        /// </summary>
        public bool IndexesSearchAreas { get; set; }

        /// <summary>
        /// Automatically index FIS
        /// </summary>
        public bool IndexesFIS { get; set; }

        /// <summary>
        /// Returns a JSON format of this object.
        /// </summary>
        /// <returns>JSON formatted string.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Parameter.")]
        public string ToJson()
        {
            // This web client view has no adaptor or connection data, so plain serialization is
            // enough.
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Constructs and populates a DFInstanceInfoWebClient from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>An object populated with the properties of the passed-in JSON string.</returns>
        public static DFInstanceInfoWebClient NewFromJson(string jsonString)
        {
            // No converter is needed because every property has a concrete type. Properties
            // missing from the JSON keep their CLR defaults, since the constructor sets nothing.
            return TdmJsonInternalConverter.DeserializeObject<DFInstanceInfoWebClient>(jsonString);
        }
    }
}
