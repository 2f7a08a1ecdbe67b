namespace NationalInstruments.TDM.DataFinder.SharedObjects.InternalObjects
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NationalInstruments.TDM.Processing.Common.Configuration;
    using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;


    /// <summary>
    /// Resolves the abstract SqlConnectionInfo to a concrete class using the numeric
    /// "ConnectionType" field.
    /// </summary>
    public class DFInstanceInfoInternalJsonConverter : JsonConverter
    {
        /// <summary>
        /// Overrides the CanConvert method.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // The base type is not listed, so this converter is reached only when it is passed
            // explicitly, as in NewFromJson.
            return (objectType == typeof(MySqlConnectionInfo) || objectType == typeof(SqlServerConnectionInfo));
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
                // Fresh settings with no converters stop this ReadJson from being entered again
                // for the concrete type.
                return JsonConvert.DeserializeObject<MySqlConnectionInfo>(item.ToString(), new JsonSerializerSettings());
            }
            else if (serializerType == (int)DatabaseType.SqlServer)
            {
                // Fresh settings here too, to avoid re-entering this converter.
                return JsonConvert.DeserializeObject<SqlServerConnectionInfo>(item.ToString(), new JsonSerializerSettings());
            }
            else
            {
                // Any "ConnectionType" value other than MySql or SqlServer ends the whole
                // deserialization here.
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
            // False means writing uses default serialization, and the default output keeps
            // "ConnectionType" for reading back.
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
            // Never reached while CanWrite returns false.
            throw new NotImplementedException();
        }
    }
}
