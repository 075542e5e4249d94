/*
 * Editor window that manages the databases listed in Settings.Config. Each database path is shown
 * in a GenericList with file browsing enabled. Its add and remove callbacks keep the settings, the
 * current database and the database tree in step. A directory that already has entries is added
 * only after the user confirms.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class DatabaseSetup : EditorWindow
    {
        [MenuItem("LORLELOR_DB/Database/Setup", false, 0)]
        public static void Open()
        {
            DatabaseSetup wnd = GetWindow<DatabaseSetup>();
            wnd.titleContent = new GUIContent("Database Setup");
            wnd.minSize = new Vector2(300, 120);
        }

        public void CreateGUI()
        {
            VisualElement root = rootVisualElement;
            GenericList listOfDatabases = new GenericList(new GenericListSetup
            {
                AddItemLabel = "Add Database:",
                RemoveButtonLabel = "Remove Selected Databases",
                ShowAddItem = true,
                ShowFileBrowse = true,
                ShowRemoveButton = true,
                ShowConfirmButton = false,
                MultiSelect = true
            });

            TemplateContainer genericCO_UXML = listOfDatabases.GetUxml();
            root.Add(genericCO_UXML);


            foreach (Database item in Settings.Config.Databases)
            {
                listOfDatabases.Add(item.Path);
            }

            listOfDatabases.OnAdd = item =>
            {
                // Any stops at the first entry, so a large folder is not fully listed;
                // EnumerateFileSystemEntries throws if the directory does not exist.
                if (Directory.EnumerateFileSystemEntries(item).Any())
                {
                    if (EditorUtility.DisplayDialog("Warning!", "Directory" + System.Environment.NewLine +
                       item + System.Environment.NewLine + "is not empty." + System.Environment.NewLine + "Do you want to continue with the validation of subdirectories?", "YES", "NO"))
                    {
                        AddDatabase(item);
                    }
                    else
                    {
                        // On NO, the path the user just entered is taken back out of the list, so
                        // it does not appear without a matching database.
                        listOfDatabases.Remove(item);
                        listOfDatabases.Clear();
                    }
                }
                else
                {
                    AddDatabase(item);
                }
            };

            // Each selected path is removed from both the config and the tree; the settings are
            // saved once after the loop.
            listOfDatabases.OnRemove = listOfPath =>
            {
                foreach (var path in listOfPath)
                {
                    Settings.Config.Remove(path);
                    DatabaseTree.RemoveDatabase(path);
                }
                Settings.Save();
            };
        }

        /// <summary>
        /// The database is validated before it is stored, then made current and saved, so the saved
        /// settings include it; the tree is updated last, after the settings are written.
        /// </summary>
        private void AddDatabase(string item)
        {
            Database db = new Database(item);
            db.Validate(true);
            Settings.Config.Databases.Add(db);
            Settings.SetCurrentDatabase(db);
            Settings.Save();
            DatabaseTree.AddDatabase(item);
        }
    }
}
