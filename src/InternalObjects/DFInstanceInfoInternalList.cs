using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NationalInstruments.TDM.Processing.Utils;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    /// <summary>
    /// Represents a list of TDM Server instances.
    /// </summary>
    public class DFInstanceInfoInternalList
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        [JsonConstructor]
        public DFInstanceInfoInternalList()
        {
            // A fresh empty list, so JSON without "Items" still gives an empty list rather than
            // null.
            Items = new List<DFInstanceInfoInternal>();
        }

        /// <summary>
        /// Instance list
        /// </summary>
        public List<DFInstanceInfoInternal> Items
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
        /// Constructs and populates a DFInstanceInfoInternalList from a JSON string.
        /// </summary>
        /// <param name="jsonString">The JSON string.</param>
        /// <returns>An object populated with the properties of the passed-in JSON string.</returns>
        public static DFInstanceInfoInternalList NewFromJson(string jsonString)
        {
            // The converter is passed so that each item's AdaptorSettings can be resolved to MySql
            // or SQL Server.
            return TdmJsonInternalConverter.DeserializeObject<DFInstanceInfoInternalList>(jsonString, new DFInstanceInfoInternalJsonConverter());
        }
    }
}
