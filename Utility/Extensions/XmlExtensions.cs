using System;
using System.IO;
using System.Xml.Serialization;

namespace Utility.Extensions
{
    /// <summary>
    /// The local files, all in the program's folder, read and written with XmlSerializer.
    /// </summary>
    public static class XmlExtensions
    {
        public static string GetXmlConferenciaConfig()
        {
            return GetXmlEnderecoConfig("ConferenciaConfig");
        }

        public static string GetXmlEnderecoConfig(string nome = "EnderecoConfig")
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nome + ".xml");
        }

        /// <summary>
        /// What the file holds, or obj itself when there is no file.
        /// </summary>
        public static T AbrirXml<T>(this T obj, string path)
        {
            if (!File.Exists(path))
                return obj;

            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void SalvarXml<T>(this T obj, string path)
        {
            using (FileStream stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
