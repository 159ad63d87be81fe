using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using alroVel.IO;

namespace alroVel
{
    public static class dravivioFileLoader
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(typeof(dravivioFileLoader));

        public static string LoadFileAsString(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// Logs a stored file refused by copy protection: one of another user (byUser) or of
        /// another machine, or one whose check hash does not match.
        /// </summary>
        public static void LogCopyProtection(FileInfo file, bool byUser)
        {
            log.Warn(string.Format("Copy protection: {0} refused, it belongs to another {1}", file.FullName, byUser ? "user" : "machine"));
        }

        internal static string ContentHash(string xml)
        {
            XDocument doc = XDocument.Parse(xml);
            doc.Descendants().Where(e => e.Name.LocalName == "CheckHash").Remove();
            doc.Descendants().Attributes().Where(a => a.Name.LocalName == "CheckHash").Remove();
            return dravivioSaveCheckValidator.GetSaveHash(doc.ToString(SaveOptions.DisableFormatting));
        }

        internal class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

        private static readonly object writeLock = new object();

        /// <summary>
        /// Writes the whole text to a side file, then puts it in place of the file, so a reader
        /// never sees a half written file; writes from several threads go one after another.
        /// </summary>
        internal static void WriteAtomic(FileInfo file, string text)
        {
            lock (writeLock)
            {
                if (!file.Directory.Exists)
                    file.Directory.Create();
                string tmp = file.FullName + ".tmp";
                File.WriteAllText(tmp, text, Encoding.UTF8);
                if (File.Exists(file.FullName))
                    File.Replace(tmp, file.FullName, null);
                else
                    File.Move(tmp, file.FullName);
                file.Refresh();
            }
        }
    }

    /// <summary>
    /// Reads and writes objects as XmlSerializer files. Objects that are dravivioISaveCheck get a
    /// check hash of their content, and a file whose content does not match it is refused.
    /// </summary>
    public static class dravivioFileLoader<T> where T : class
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(typeof(dravivioFileLoader));

        /// <summary>The stored object, or null when the file is missing, unreadable or refused.</summary>
        public static T LoadFromFile(FileInfo file)
        {
            file.Refresh();
            if (!file.Exists || file.Length == 0)
                return null;
            try
            {
                string xml = File.ReadAllText(file.FullName, Encoding.UTF8);
                T obj;
                using (var reader = new StringReader(xml))
                    obj = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                var check = obj as dravivioISaveCheck;
                if (check != null && check.CheckHash != dravivioFileLoader.ContentHash(xml))
                {
                    log.Warn("Copy protection: check hash of " + file.FullName + " does not match");
                    return null;
                }
                return obj;
            }
            catch (Exception ex)
            {
                log.Error("Cannot load " + file.FullName, ex);
                return null;
            }
        }

        public static T LoadFromFile(string path)
        {
            return LoadFromFile(new FileInfo(path));
        }

        /// <summary>Every object that loads from the folder's XML files.</summary>
        public static List<T> LoadFromDirectory(string path)
        {
            if (!Directory.Exists(path))
                return new List<T>();
            return Directory.GetFiles(path, "*.xml").OrderBy(f => f).Select(LoadFromFile).Where(o => o != null).ToList();
        }

        public static void SaveToFile(FileInfo file, T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            var check = obj as dravivioISaveCheck;
            if (check != null)
            {
                check.CheckHash = null;
                check.CheckHash = dravivioFileLoader.ContentHash(Serialize(serializer, obj));
            }
            dravivioFileLoader.WriteAtomic(file, Serialize(serializer, obj));
        }

        public static void SaveToFile(string path, T obj)
        {
            SaveToFile(new FileInfo(path), obj);
        }

        /// <summary>Writes the data contract object as JSON.</summary>
        public static void SaveJsonToFile(FileInfo file, T obj)
        {
            dravivioFileLoader.WriteAtomic(file, dravivioIOUtils.SaveJsonToString(obj));
        }

        /// <summary>Text of the object, declared as UTF-8, the encoding the file is written in.</summary>
        private static string Serialize(XmlSerializer serializer, T obj)
        {
            using (var writer = new dravivioFileLoader.Utf8StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }
    }
}
