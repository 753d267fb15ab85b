using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace EasyPay.Tool
{
    /// <summary>
    /// Small values of the running program (login token, user name, user cache), kept across runs
    /// in a JSON file in its data folder.
    /// </summary>
    public static class LocalDataFactory
    {
        private static readonly object locker = new object();

        private static LocalData current;

        /// <summary>
        /// The running program's data folder: roaming AppData\EasyPay\(entry assembly name).
        /// </summary>
        internal static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EasyPay", (Assembly.GetEntryAssembly() ?? typeof(LocalDataFactory).Assembly).GetName().Name);

        public static LocalData GetLocalDataByCurrentEnv()
        {
            lock (locker)
            {
                return current ?? (current = new LocalData(Path.Combine(DataFolder, "LocalData.json")));
            }
        }
    }

    public class LocalData
    {
        private readonly string path;

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal LocalData(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                // A file that cannot be read as JSON is started afresh.
                try
                {
                    values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? values;
                }
                catch (JsonException)
                {
                    values.Clear();
                }
            }
        }

        /// <summary>
        /// Null for a key never set.
        /// </summary>
        public string GetValue(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public void SetValue(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values));
            }
        }
    }
}
