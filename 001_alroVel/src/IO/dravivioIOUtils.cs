/*
 * Converts objects to and from XML text or files with XmlSerializer, writes data contract objects
 * as JSON, and picks the first unused numbered file name in a folder. LoadXmlFromFileNoException
 * turns any read or parse failure into default(T), logged only when asked.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;

namespace alroVel.IO
{
    public static class dravivioIOUtils
    {
        public static T LoadXmlFromString<T>(this string xml)
        {
            using (var reader = new StringReader(xml))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        public static string SaveXmlToString<T>(T obj)
        {
            using (var writer = new StringWriter())
            {
                // A plain StringWriter reports UTF-16, so the XML declaration names that encoding,
                // unlike the file loader's UTF-8 writer.
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>The object read from the XML file, or default when it cannot be read.</summary>
        public static T LoadXmlFromFileNoException<T>(string fileName, bool logError = false)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                if (logError)
                    dravivioLogger.GetLogger(typeof(dravivioIOUtils)).Error("Cannot load " + fileName, ex);
                // For a class type this is null, so callers must check the result.
                return default(T);
            }
        }

        /// <summary>JSON of a data contract object; null gives "null".</summary>
        public static string SaveJsonToString(object obj)
        {
            if (obj == null) return "null";
            using (var ms = new MemoryStream())
            {
                // Uses the runtime type, since the parameter is typed object.
                new DataContractJsonSerializer(obj.GetType()).WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// First file of the folder, named by nameOf(1), nameOf(2), ..., that does not exist yet.
        /// </summary>
        public static FileInfo GenerateNewFile(DirectoryInfo dir, Func<int, string> nameOf)
        {
            // Counts up from 1 until a name is free and creates no file; with nameOf(1) and
            // nameOf(2) present it returns nameOf(3).
            for (int i = 1; ; i++)
            {
                FileInfo file = dir.CreateFileInfo(nameOf(i));
                if (!file.Exists)
                    return file;
            }
        }
    }
}
