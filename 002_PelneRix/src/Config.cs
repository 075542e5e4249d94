using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace PelneRix
{
    public class Config
    {
        /// <summary>
        /// Find the database with the specified path among the configured databases
        /// </summary>
        /// <param name="path">The database path</param>
        /// <returns>If path are already added to config return true and the database otherwise returns false and null database</returns>
        public (bool, Database) GetDatabase(string path)
        {
            var db = Find(path);
            if (db is null)
            {
                return (false, db);
            }
            return (true, db);
        }

        /// <summary>
        /// Remove the database with the specified path from the list of databases
        /// </summary>
        /// <param name="databasePath">The database path</param>
        public void Remove(string databasePath)
        {
            var db = Find(databasePath);
            if (db != null)
            {
                // Reading CurrentDatabase here yields a fresh empty database when nothing matches
                // the selection.
                bool selected = CurrentDatabase.Path == databasePath ? true : false;
                Databases.Remove(db);
                // When the last database is removed, SelectedDatabase still names it and
                // CurrentDatabase falls back to a new empty database.
                if (selected && Databases.Count > 0)
                {
                    SelectedDatabase = Databases[0].Path;
                }
            }
        }
        private Database Find(string path)
        {
            return Databases.Find(x => x.Path == path);
        }
        public string SelectedDatabase = "";
        public List<Database> Databases = new List<Database>();
        [JsonIgnore] public Database CurrentDatabase => InternalCurrentDatabase();
        protected Database InternalCurrentDatabase()
        {
            // Never null: an unmatched selection yields a new empty Database each time, so changes
            // made to it are not kept.
            return Find(SelectedDatabase) ?? new Database();
        }
        /// <summary>
        /// Make sure the next time the plugin is uploaded, everything will work fine.
        /// Call this method when the plugin loaded
        /// </summary>
        public void Validate()
        {
            // Backwards so RemoveAt does not skip entries; databases that no longer exist are
            // dropped before reselecting.
            for (int i = Databases.Count - 1; i >= 0; i--)
            {
                if (!Databases[i].Exists())
                {
                    Databases.RemoveAt(i);
                }
            }
            if (!CurrentDatabase.Exists() && Databases.Count > 0)
            {
                SelectedDatabase = Databases[0].Path;
            }
            foreach (var db in Databases)
            {
                db.Validate(false);
            }
        }
    }
}
