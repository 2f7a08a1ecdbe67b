/*
 * Loads instance configuration from JSON into the matching concrete subclass and turns it back
 * into text. NewFromJsonFile and NewFromJson build the same serializer settings, register
 * ConfigBaseConverter and pass the text to TdmJsonInternalConverter. When ConfigBase is requested,
 * the converter reads the integer InstanceType and deserializes the whole object as ConfigDFSE,
 * ConfigDPP or ConfigFED. Each subclass constructor sets defaults first, so JSON properties that
 * are absent keep those values.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NationalInstruments.TDM.Processing.MessageLibrary.MessageObjects;
using NationalInstruments.TDM.Processing.Utils;

namespace NationalInstruments.TDM.DataFinder.SharedObjects.Config
{
    /// <summary>
    /// Abstract, so JSON can only become a ConfigBase through ConfigBaseConverter, which picks the
    /// subclass from InstanceType.
    /// </summary>
    public abstract class ConfigBase
    {
        public TDMServerInstanceType InstanceType { get; set; }

        public Guid EnvironmentId { get; set; }

        public string InstanceName { get; set; }

        public uint VersionMajor { get; set; }

        public uint VersionMinor { get; set; }

        public uint VersionUpdate { get; set; }

        public static ConfigBase NewFromJsonFile(string jsonFile)
        {
            // Rejects a null, blank or nonexistent path with an ArgumentException that has no
            // message, before any read is attempted.
            if (string.IsNullOrWhiteSpace(jsonFile) || !File.Exists(jsonFile))
            {
                throw new ArgumentException();
            }

            // The file is read as UTF-8 regardless of any byte-order mark.
            var data = File.ReadAllText(jsonFile, Encoding.UTF8);
            var serializeSettings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            serializeSettings.Converters.Add(new ConfigBaseConverter());

            return TdmJsonInternalConverter.DeserializeObject<ConfigBase>(data, serializeSettings);
        }

        public static ConfigBase NewFromJson(string jsonString)
        {
            if (string.IsNullOrWhiteSpace(jsonString))
            {
                throw new ArgumentException();
            }

            var serializeSettings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            serializeSettings.Converters.Add(new ConfigBaseConverter());
            return TdmJsonInternalConverter.DeserializeObject<ConfigBase>(jsonString, serializeSettings);
        }

        public string ToJson()
        {
            return TdmJsonInternalConverter.SerializeObject(this);
        }

        /// <summary>
        /// Serializes the argument, not this instance, as compact JSON, then UTF-8 encodes it and
        /// Base64 encodes the bytes.
        /// </summary>
        public string ToJsonBase64<T>(T obj)
        {
            var yamlString = JsonConvert.SerializeObject(obj, Formatting.None);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(yamlString));
        }
    }

    public class ConfigBaseConverter : JsonConverter
    {
        /// <summary>
        /// Matches ConfigBase exactly, so deserializing straight to a subclass never enters this
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ConfigBase);
        }

        /// <summary>
        /// The whole object is loaded first so InstanceType can be read wherever it appears, and
        /// the same JSON is then parsed again as the chosen subclass.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // InstanceType must be present as an integer; it is cast to the enum with no range
            // check, so an unlisted number reaches the default branch.
            var type = (TDMServerInstanceType)jsonObject["InstanceType"].Value<int>();
            switch (type)
            {
                case TDMServerInstanceType.DataFiner_SearchEngine:
                    // Uses fresh default settings, so the serializer argument and the caller's
                    // settings are not applied to the subclass.
                    return JsonConvert.DeserializeObject<ConfigDFSE>(jsonObject.ToString(), new JsonSerializerSettings());
                case TDMServerInstanceType.DataFiner_DataProcessing:
                    return JsonConvert.DeserializeObject<ConfigDPP>(jsonObject.ToString(), new JsonSerializerSettings());
                case TDMServerInstanceType.DataFiner_Federation:
                    return JsonConvert.DeserializeObject<ConfigFED>(jsonObject.ToString(), new JsonSerializerSettings());
                // Any InstanceType outside the three handled values fails with a plain Exception.
                default:
                    throw new Exception("Unknown type.");
            }
        }

        /// <summary>
        /// Returning false makes Json.NET serialize ConfigBase objects itself, so WriteJson is
        /// never called when writing.
        /// </summary>
        public override bool CanWrite { get { return false; } }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

    }
}
