using System;
using System.IO;
using EasyPay.Tool;
using Newtonsoft.Json;

namespace EasyPay.Until
{
    /// <summary>
    /// Loads and saves a model as a JSON file. A null path means the model's own file,
    /// (type name).json in the program's data folder.
    /// </summary>
    public static class JsonConfig
    {
        /// <summary>
        /// True when the file was read, or there is none yet and the model stays as it is; false
        /// with the reason when it cannot be read.
        /// </summary>
        public static (bool, string) LoadConfig<T>(ref T model, string path)
        {
            path = path ?? GetModelPath<T>();
            try
            {
                if (File.Exists(path))
                {
                    var loaded = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                    if (loaded != null)
                    {
                        model = loaded;
                    }
                }
                return (true, null);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        public static (bool, string) SaveConfig<T>(T model, string path, bool indented)
        {
            path = path ?? GetModelPath<T>();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(model, indented ? Formatting.Indented : Formatting.None));
                return (true, null);
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        private static string GetModelPath<T>()
        {
            return Path.Combine(LocalDataFactory.DataFolder, typeof(T).Name + ".json");
        }
    }

    public static class Utils
    {
        /// <summary>
        /// A copy made through JSON: public properties only.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
