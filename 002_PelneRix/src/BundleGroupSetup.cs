/*
 * Editor window that lists the bundle groups of the current database and lets the user add or
 * remove them. CreateGUI fills a GenericList with the names from
 * Settings.Config.CurrentDatabase.BundleGroups, then wires the list's add and remove callbacks so
 * each change updates the database, saves the settings and refreshes the database tree.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
    public class BundleGroupSetup : EditorWindow
    {
        public static void Open()
        {
            BundleGroupSetup wnd = GetWindow<BundleGroupSetup>();
            wnd.titleContent = new GUIContent("Bundle Groups");
            wnd.minSize = new Vector2(344, 144);
        }

        private void CreateGUI()
        {
            VisualElement root = rootVisualElement;
            GenericList listOfGroups = new GenericList(new GenericListSetup
            {
                AddItemLabel = "New Bundle Group:",
                RemoveButtonLabel = "Remove Selected Bundle Groups",
                ShowAddItem = true,
                ShowFileBrowse = false,
                ShowRemoveButton = true,
                ShowConfirmButton = false,
                MultiSelect = true
            });

            TemplateContainer genericCO_UXML = listOfGroups.GetUxml();
            root.Add(genericCO_UXML);


            foreach (BundleGroup item in Settings.Config.CurrentDatabase.BundleGroups)
            {
                    listOfGroups.Add(item.Name);
            }

            // Runs for a single new name: the group is created in the current database first, so
            // the save and the tree refresh that follow both see it.
            listOfGroups.OnAdd = group =>
            {
                Settings.Config.CurrentDatabase.CreateBundleGroup(group);
                Settings.Save();
                DatabaseTree.Refresh();
            };

            // With MultiSelect on, this receives every selected name at once; saving and
            // refreshing run once after the loop rather than once per group.
            listOfGroups.OnRemove = listOfGroup =>
            {
                
                foreach (var groupName in listOfGroup)
                {
                    Settings.Config.CurrentDatabase.RemoveBundleGroup(groupName);
                }
                Settings.Save();
                DatabaseTree.Refresh();
            };
        }
    }
}
