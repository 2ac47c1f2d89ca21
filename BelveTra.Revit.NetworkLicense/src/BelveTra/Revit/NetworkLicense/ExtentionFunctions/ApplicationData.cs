using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace BelveTra.Revit.NetworkLicense.ExtentionFunctions
{
    /// <summary>
    /// Reads and writes licence objects as XML encrypted with a key made of where the file belongs
    /// (machine, server, folder): the local user licence in this product's folder under the local
    /// application data, the shared licence at a full path.
    /// </summary>
    public static class ApplicationData
    {
        /// <summary>
        /// Null when the file is not there; throws when it cannot be decrypted with the key.
        /// </summary>
        public static object DeserializeLicenseXml(Type type, string fileName, string key, string serverName)
        {
            return DeserializeLicenceFromPath(type, GetLocalFilePath(fileName), key);
        }

        public static void SerializeLicence(object licence, string fileName, string key)
        {
            SerializeLicenseXmlWithPath(licence, GetLocalFilePath(fileName), key);
        }

        public static object DeserializeLicenceFromPath(Type type, string fullPath, string key)
        {
            if (!File.Exists(fullPath))
                return null;
            using (var aes = CreateAes(key))
            using (var file = File.OpenRead(fullPath))
            using (var stream = new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read))
                return new XmlSerializer(type).Deserialize(stream);
        }

        public static void SerializeLicenseXmlWithPath(object licence, string fullPath, string key)
        {
            using (var aes = CreateAes(key))
            using (var file = File.Create(fullPath))
            using (var stream = new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write))
                new XmlSerializer(licence.GetType()).Serialize(stream, licence);
        }

        internal static string GetLocalFilePath(string fileName)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), typeof(ApplicationData).Assembly.GetName().Name);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        private static Aes CreateAes(string key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key);
            var aes = Aes.Create();
            using (var sha = SHA256.Create()) aes.Key = sha.ComputeHash(bytes);
            using (var md5 = MD5.Create()) aes.IV = md5.ComputeHash(bytes);
            return aes;
        }
    }
}
