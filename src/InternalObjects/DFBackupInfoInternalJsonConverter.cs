namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NationalInstruments.TDM.Processing.Common.Configuration;
    using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;


    /// <summary>
    /// Reads polymorphic SqlConnectionInfo JSON by its numeric "ConnectionType" field. It has the
    /// same logic as DFInstanceInfoInternalJsonConverter but also claims the abstract base type, so
    /// it can be attached where a property is declared as SqlConnectionInfo.
    /// </summary>
    public class DFBackupInfoInternalJsonConverter : JsonConverter
    {
        /// <summary>
        /// Overrides the CanConvert method.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // The base type is listed so that properties declared as SqlConnectionInfo reach
            // ReadJson. Without it the serializer would try to create the base type directly.
            return (objectType == typeof(SqlConnectionInfo) || objectType == typeof(MySqlConnectionInfo) || objectType == typeof(SqlServerConnectionInfo));
        }

        /// <summary>
        /// Reads our custom JSON format and converts it to a SqlConnectionInfo-derived object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Convert the reader's JSON string into a JObject.
            JObject item = JObject.Load(reader);

            // Reference the 'type' attribute of our converter. It tells us what
            // class to deserialize into.
            int serializerType = item["ConnectionType"].Value<int>();

            // Deserialize into the right class depending upon what the converter is.
            if (serializerType == (int)DatabaseType.MySql)
            {
                // The inner call gets fresh settings with no converters. Passing this converter
                // again would send the concrete type back into ReadJson and recurse without end.
                return JsonConvert.DeserializeObject<MySqlConnectionInfo>(item.ToString(), new JsonSerializerSettings());
            }
            else if (serializerType == (int)DatabaseType.SqlServer)
            {
                // Fresh settings here as well, so the concrete type is not routed back into this
                // converter.
                return JsonConvert.DeserializeObject<SqlServerConnectionInfo>(item.ToString(), new JsonSerializerSettings());
            }
            else
            {
                // A missing "ConnectionType" property fails one step earlier, when the indexer
                // returns null. Any value other than MySql or SqlServer ends up here.
                throw new Exception("Unknown type.");
            }
        }

        /// <summary>
        /// This is used only to Write JSON. If you are not writing JSON, you can
        /// ignore this. Return false on 'CanWrite' and then you can throw an exception
        /// on WriteJson().
        /// </summary>
        public override bool CanWrite
        {
            // Returning false makes Newtonsoft use default serialization on write, and default
            // output carries "ConnectionType" for reading back. WriteJson is therefore never
            // called.
            get { return false; }
        }

        /// <summary>
        /// This is used only to Write JSON. If you are not writing JSON, you can
        /// ignore this. Return false on 'CanWrite' and then you can throw an exception
        /// on WriteJson().
        /// </summary>
        /// <exception cref="System.NotImplementedException">This converter does not write JSON. Use the default serialization method.</exception>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
