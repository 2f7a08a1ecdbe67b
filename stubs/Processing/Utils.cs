// Stand-in for the outside processing library: JSON, passwords, legacy streams, versions and the
// base of saved configurations.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace NationalInstruments.TDM.Processing.Utils
{
    /// <summary>
    /// The server's JSON settings: enums as numbers and DateTime kinds kept.
    /// </summary>
    public static class TdmJsonInternalConverter
    {
        private static JsonSerializerSettings Apply(JsonSerializerSettings settings)
        {
            settings.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;
            return settings;
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented, Apply(new JsonSerializerSettings()));
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Apply(new JsonSerializerSettings()));
        }

        public static T DeserializeObject<T>(string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(json, Apply(settings));
        }

        public static T DeserializeObject<T>(string json, params JsonConverter[] converters)
        {
            var settings = Apply(new JsonSerializerSettings());
            foreach (var converter in converters)
            {
                settings.Converters.Add(converter);
            }
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }

    /// <summary>
    /// Reversible password encryption (AES with this library's own key and a fresh IV). The text is
    /// Base64, so it holds no markup characters.
    /// </summary>
    public static class CryptPassword
    {
        private static readonly byte[] _key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("processing stand-in password key"));

        public static string Encrypt(string password)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(password ?? string.Empty);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        internal static string Decrypt(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }

    /// <summary>
    /// Reads the tags of a legacy configuration stream such as
    /// &lt;database&gt;x&lt;/database&gt;&lt;pwd s="1" c="1"&gt;...&lt;/pwd&gt;.
    /// </summary>
    public class XMLParamParser
    {
        private readonly string _stream;

        public XMLParamParser(string stream)
        {
            _stream = stream ?? string.Empty;
        }

        private Match FindTag(string tag)
        {
            string escaped = Regex.Escape(tag);
            return Regex.Match(_stream, "<" + escaped + @"(?<attributes>\s[^>]*)?>(?<text>.*?)</" + escaped + ">", RegexOptions.Singleline);
        }

        public string GetTagValue(string tag)
        {
            Match match = FindTag(tag);
            return match.Success ? match.Groups["text"].Value : string.Empty;
        }

        /// <summary>
        /// Decrypts the text when the tag is marked s="1" c="1", else gives it as it is.
        /// </summary>
        public string GetPassword(string tag)
        {
            Match match = FindTag(tag);
            if (!match.Success)
            {
                return string.Empty;
            }

            string attributes = match.Groups["attributes"].Value;
            string text = match.Groups["text"].Value;
            bool encrypted = Regex.IsMatch(attributes, @"\bs=""1""") && Regex.IsMatch(attributes, @"\bc=""1""");
            return encrypted ? CryptPassword.Decrypt(text) : text;
        }
    }

    /// <summary>
    /// A server version: major.minor.update.build.
    /// </summary>
    public class TdmServerVersion
    {
        private readonly uint _major;
        private readonly uint _minor;
        private readonly uint _update;
        private readonly uint _build;

        public TdmServerVersion(uint major, uint minor, uint update, uint build)
        {
            _major = major;
            _minor = minor;
            _update = update;
            _build = build;
        }

        /// <summary>
        /// Parses "major.minor.update" or "major.minor.update.build".
        /// </summary>
        public TdmServerVersion(string version)
        {
            string[] parts = (version ?? string.Empty).Trim().Split('.');
            if (parts.Length < 3 || parts.Length > 4)
            {
                throw new FormatException(string.Format("'{0}' is no server version.", version));
            }

            _major = uint.Parse(parts[0]);
            _minor = uint.Parse(parts[1]);
            _update = uint.Parse(parts[2]);
            _build = parts.Length == 4 ? uint.Parse(parts[3]) : 0;
        }

        /// <summary>
        /// Major, minor and update packed into one number, a byte each above a free low byte.
        /// </summary>
        public uint GetVersionWithoutBuild()
        {
            return ((_major & 0xFF) << 24) | ((_minor & 0xFF) << 16) | ((_update & 0xFF) << 8);
        }
    }

    /// <summary>
    /// Base of a configuration that is saved as Configuration.json in its own folder.
    /// </summary>
    public abstract class ConfigBase
    {
        private const string ConfigurationFileName = "Configuration.json";

        [JsonProperty("Name")]
        public string Name { get; private set; }

        [JsonProperty("LastExportTime")]
        public DateTime LastExportTime { get; private set; }

        public void SetName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Records when the configuration was saved.
        /// </summary>
        protected virtual void SetLastExportStamps()
        {
            LastExportTime = DateTime.UtcNow;
        }

        public static void SaveToFile(ConfigBase config, string folder)
        {
            Directory.CreateDirectory(folder);
            config.SetLastExportStamps();
            File.WriteAllText(Path.Combine(folder, ConfigurationFileName), TdmJsonInternalConverter.SerializeObject(config), Encoding.UTF8);
        }

        public static T NewFromJson<T>(string folder) where T : ConfigBase
        {
            string json = File.ReadAllText(Path.Combine(folder, ConfigurationFileName), Encoding.UTF8);
            return TdmJsonInternalConverter.DeserializeObject<T>(json);
        }
    }
}

namespace NationalInstruments.TDM.Processing.Utils.Exceptions
{
    /// <summary>
    /// A fault in what the client asked for.
    /// </summary>
    public class ProcessingClientException : Exception
    {
        public ProcessingClientException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A failed processing operation, with its name and details.
    /// </summary>
    public class ProcessingException : Exception
    {
        public ProcessingException(string operation, string message, string detail, Exception inner) : base(message, inner)
        {
            Operation = operation;
            Detail = detail;
        }

        public string Operation { get; private set; }

        public string Detail { get; private set; }
    }
}
