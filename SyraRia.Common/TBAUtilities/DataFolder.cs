using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// The product's data folder (SYRARIA_DATA_DIR, else CommonApplicationData\SyraRia) and its
    /// plain XML stores, one XmlSerializer file each.
    /// </summary>
    public static class DataFolder
    {
        private static readonly ConcurrentDictionary<string, object> m_Locks = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SYRARIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyraRia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string FileOf(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>Reads a store; a missing file gives a new, empty one.</summary>
        public static T Load<T>(string name) where T : new()
        {
            string file = FileOf(name);
            if (!File.Exists(file))
                return new T();
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (stream.Length == 0)
                    return new T();
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Loads a store, applies the change and saves it when the change says so; true when saved.
        /// Changes of one store in this process run one at a time.
        /// </summary>
        public static bool Change<T>(string name, Func<T, bool> change) where T : new()
        {
            lock (m_Locks.GetOrAdd(name, n => new object()))
            {
                T data = Load<T>(name);
                if (!change(data))
                    return false;
                Save(name, data);
                return true;
            }
        }

        /// <summary>Writes a store whole, through a temporary file so a reader never sees half of it.</summary>
        public static void Save<T>(string name, T data)
        {
            string file = FileOf(name);
            string temp = file + ".tmp";
            using (FileStream stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
                new XmlSerializer(typeof(T)).Serialize(stream, data);
            if (File.Exists(file))
                File.Replace(temp, file, null);
            else
                File.Move(temp, file);
        }
    }
}
