/*
 * Keeps small persistent records in a LiteDB file named MyData.db, inside a per-app folder under
 * the user's application-data directory, and creates that folder first on every call. It stores
 * messages whose upload failed and returns only those created on the current Beijing date. It also
 * stores one-time values, the first-launch time and a user id, plus per-name counters that restart
 * each day or version. Every method opens and closes the database within the call. GetUserId,
 * SetUploadFailString, DeleteUploadFailString and GetUpdateSerialNo do so inside DBLocker, so
 * those calls within one process run one at a time.
 */
using LiteDB;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DradaVio.Utils
{
    public class DBHelper
    {
        /// <summary>
        /// Roaming application-data folder; the Create option makes sure it exists.
        /// </summary>
        private static string savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// Serializes the methods that lock on it, all of which open the same database file.
        /// </summary>
        private static object DBLocker = new object();

        private static void CheckFolder(string _dbFolder)
        {
            if (!Directory.Exists(savePath + "/" + _dbFolder))
            {
                Directory.CreateDirectory(savePath + "/" + _dbFolder);
            }
        }
        
        public static string[] GetUploadFailStringForToday(string _dbFolder)
        {
            CheckFolder(_dbFolder);
            using (LiteDatabase db = new LiteDatabase(savePath + "/" + _dbFolder + "/MyData.db"))
            {
                var cl = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                // Compares only the Beijing date, so messages stored the day before stop being
                // returned after midnight.
                var data = cl.Find(x => x.CreateTime.Date == EnvironmentHelper.GetBeijingTimeNow.Date);
                if (data.Count() > 0)
                {
                    return data.Select(v => v.Msg).ToArray();
                }
                else
                {
                    return new string[0];
                }
            }
        }

        public static long GetFirstLauchTime(string _dbFolder)
        {
            CheckFolder(_dbFolder);
            using (LiteDatabase db = new LiteDatabase(savePath + "/" + _dbFolder + "/MyData.db"))
            {
                var cl = db.GetCollection<Config>("Config");
                var data = cl.FindOne(v => v.Name == "FirstInstall");
                if (data == null)
                {
                    // Stored on the first call as Unix seconds taken from the machine clock, not
                    // the network-corrected time; later calls return that same value.
                    data = new Config()
                    {
                        Name = "FirstInstall",
                        Value = new DateTimeOffset(DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds().ToString()
                    };
                    cl.Insert(data);
                }
                return long.Parse(data.Value);
            }
        }

        /// <summary>
        /// The first call stores a new GUID; later calls return it, so it stays fixed across runs.
        /// </summary>
        public static string GetUserId(string _dbFolder)
        {
            CheckFolder(_dbFolder);
            lock (DBLocker)
            {
                using (LiteDatabase db = new LiteDatabase(savePath + "/" + _dbFolder + "/MyData.db"))
                {
                    var cl = db.GetCollection<Config>("Config");
                    var data = cl.FindOne(v => v.Name == "UserId");
                    if (data == null)
                    {
                        // The "N" format gives 32 hex digits with no hyphens.
                        data = new Config()
                        {
                            Name = "UserId",
                            Value = Guid.NewGuid().ToString("N")
                        };
                        cl.Insert(data);
                    }
                    return data.Value;
                }
            }
        }

        public static void SetUploadFailString(string msg, string _dbFolder)
        {
            CheckFolder(_dbFolder);
            lock (DBLocker)
            {
                using (LiteDatabase db = new LiteDatabase(savePath + "/" + _dbFolder + "/MyData.db"))
                {
                    var cl = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // CreateTime is stored in Beijing time so GetUploadFailStringForToday can
                    // match it against the current Beijing date.
                    var model = new UploadFailMsg()
                    {
                        GUID = Guid.NewGuid().ToString(),
                        Msg = msg,
                        CreateTime = EnvironmentHelper.GetBeijingTimeNow
                    };
                    cl.Insert(model);
                }
            }
        }
        public static void DeleteUploadFailString(string msg, string _dbFolder)
        {
            CheckFolder(_dbFolder);
            lock (DBLocker)
            {
                using (LiteDatabase db = new LiteDatabase(savePath + "/" + _dbFolder + "/MyData.db"))
                {
                    var cl = db.GetCollection<UploadFailMsg>("UploadFailMsg");
                    // Removes only the first record whose text matches exactly; a message stored
                    // twice needs two calls, and no match does nothing.
                    var model = cl.FindOne(v => v.Msg == msg);
                    if (model != null)
                    {
                        cl.Delete(model.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a per-name sequence number for the current Beijing day and version: with version
        /// "x", three calls on one day return 0, 1 and 2, while the first call on the next day or
        /// with another version returns 0 and restarts the count.
        /// </summary>
        public static int GetUpdateSerialNo(string name, string _dbFolder, string version)
        {
            CheckFolder(_dbFolder);
            lock (DBLocker)
            {
                using (LiteDatabase db = new LiteDatabase(savePath + @"\" + _dbFolder + @"\MyData.db"))
                {
                    var collection = db.GetCollection<IncreaseNo>("IncreaseNo");
                    var model = collection.FindOne(v => v.Name == name);
                    // A name seen for the first time is stored with value 0, which is returned.
                    if (model == null)
                    {
                        collection.Insert(new IncreaseNo
                        {
                            Name = name,
                            Value = 0,
                            RecordDate = EnvironmentHelper.GetBeijingTimeNow,
                            Version = version
                        });
                        return 0;
                    }
                    else if (model.RecordDate.Date == EnvironmentHelper.GetBeijingTimeNow.Date && model.Version == version)
                    {
                        model.Value += 1;
                        collection.Update(model);
                        return model.Value;
                    }
                    else
                    {
                        model.Value = 0;
                        model.RecordDate = EnvironmentHelper.GetBeijingTimeNow;
                        model.Version = version;
                        collection.Update(model);
                        return 0;
                    }
                }
            }
        }

        #region Model.Private

        /// <summary>
        /// A failed upload kept as its serialized message text; Id is the key used when deleting
        /// it.
        /// </summary>
        private class UploadFailMsg
        {
            public int Id { get; set; }
            public string GUID { get; set; }
            public string Msg { get; set; }

            public DateTime CreateTime { get; set; }
        }

        /// <summary>
        /// Name/value pair for a single setting, looked up by Name.
        /// </summary>
        private class Config
        {
            public int id { get; set; }
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Counter state per Name: the last value returned, the Beijing time it was created or last
        /// reset, and the version it counts for.
        /// </summary>
        private class IncreaseNo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Value { get; set; }
            public DateTime RecordDate { get; set; }

            public string Version { get; set; }
        }

        #endregion Model.Private
    }
}
