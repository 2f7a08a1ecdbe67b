using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Utils;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Represents a list of TDM Server instances for web client.
    /// </summary>
    public class DFInstanceInfoWebClientList
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        [JsonConstructor]
        public DFInstanceInfoWebClientList()
        {
            // Items starts empty, so JSON without "Items" still gives an empty list rather than
            // null.
            Items = new List<DFInstanceInfoWebClient>();
        }

        /// <summary>
        /// Instance list
        /// </summary>
        public List<DFInstanceInfoWebClient> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a JSON format of this object.
        /// </summary>
        /// <returns>JSON formatted string.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Parameter.")]
        public string ToJson()
        {
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Constructs and populates a DFInstanceInfoWebClientList from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>An object populated with the properties of the passed-in JSON string.</returns>
        public static DFInstanceInfoWebClientList NewFromJson(string jsonString)
        {
            // Items are plain DFInstanceInfoWebClient objects, so no converter is passed.
            return TdmJsonInternalConverter.DeserializeObject<DFInstanceInfoWebClientList>(jsonString);
        }
    }
}
