/*
 * Keeps the editor's Config in three places: in memory, in SessionState, and in a JSON file under
 * persistentDataPath. Init runs when the editor loads. It reads the file into the session and into
 * memory, then Save writes the file back and takes a JSON snapshot of each database. Changes
 * compares the current database's JSON against that snapshot. The Config property falls back to
 * the session copy, and then to a new Config, when the in-memory copy is null.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;
using Newtonsoft.Json;

namespace PelneRix
{
    internal static class Settings
    {
        /// <summary>
        /// Resolves to "Settings.json" inside Application.persistentDataPath.
        /// </summary>
        public static string Json { get { return Path.Combine(Application.persistentDataPath, Define.Settings + ".json"); } }
        public static Config Config { get { ValidateCurrentConfig(); return currentConfig; } }
        public static bool Changes { get { return InternalChanges(); } }
        public static string CurrentDbPath { get { return Config.CurrentDatabase.Path; } }

        public static void Init()
        {
            // Load a saved Config.
            if (!File.Exists(Json))
            {
                // With no file, Save is never called, so the snapshot stays empty and Changes
                // reports true until the first Save.
                return;
            }

            string json = File.ReadAllText(Json);

            // Save to the session to mimic Serialize/deserialization UnityEditor 
            SessionState.SetString(Define.Settings, json);

            currentConfig = JsonConvert.DeserializeObject<Config>(json);
            // If the file deserializes to null, the Config getter later tries the session string,
            // which holds the same JSON, and then creates a new Config.
            currentConfig?.Validate();

            // Saving right after loading fills StoredJson, so an unchanged database starts with
            // Changes returning false.
            Save();
        }
        public static void Save()
        {
            string json = JsonConvert.SerializeObject(Config);
            File.WriteAllText(Json, json);

            UpdateStoredJson();
        }
        public static bool SetCurrentDatabase(string path)
        {
            // Item1 says whether a database was found, and Item2 holds that database.
            var result = Config.GetDatabase(path);
            bool found = result.Item1;
            Database db = result.Item2;
            if (found)
            {
                Config.SelectedDatabase = db.Path;
            }
            return found;
        }
        public static bool SetCurrentDatabase(Database database)
        {
            // Matches by Path only and selects the stored entry, not the object passed in.
            Database db = Config.Databases.Find(x => x.Path == database.Path);
            if (db != null)
            {
                Config.SelectedDatabase = db.Path;
            }
            return db != null;
        }

        private static void ValidateCurrentConfig()
        {
            // We need to keep the actual Config for dont restore it everytime we need it.
            // We store it in the session state and only in the saving will write it to a the Setting.json file.
            if (currentConfig == null)
            {
                // currentConfig starts as a new Config, so this session fallback runs only after
                // Init has set it to null.
                currentConfig = JsonConvert.DeserializeObject<Config>(SessionState.GetString(Define.Settings, System.String.Empty));
            }

            // If no session config, create a new one.
            if (currentConfig == null)
            {
                currentConfig = new Config();
            }
        }
        private static bool InternalChanges()
        {
            // Validate if something changed in the Config.
            JsonDb json_db = StoredJson.Find(x => x.Path == CurrentDbPath);
            if (json_db == null)
            {
                // A database that has never been saved counts as changed.
                return true;
            }

            string json = JsonConvert.SerializeObject(Config.CurrentDatabase);
            return json_db.Json != json;
        }
        private static void UpdateStoredJson()
        {
            // The snapshot list is rebuilt from scratch on every Save.
            StoredJson = new List<JsonDb>();
            foreach (var db in Config.Databases)
            {
                JsonDb json_db = new JsonDb
                {
                    Path = db.Path,
                    Json = JsonConvert.SerializeObject(db)
                };
                StoredJson.Add(json_db);
            }
        }

        private static List<JsonDb> StoredJson = new List<JsonDb>();
        private static Config currentConfig = new Config();
    }

    internal class JsonDb
    {
        public string Path = null;
        public string Json = null;
    }
}
