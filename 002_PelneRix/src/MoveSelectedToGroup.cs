/*
 * Provides an editor window that moves the selected bundles of the current database into one
 * chosen group, both on disk and in Settings.Config. Open first checks that some group has a
 * selected bundle, then opens the window. CreateGUI fills a single-select GenericList with the
 * group names. Its confirm handler moves each selected bundle folder into the chosen group's
 * directory and asks before replacing a bundle with the same name. When at least one bundle was
 * moved, it saves the settings and refreshes DatabaseTree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
    public class MoveSelectedToGroup : EditorWindow
    {
        /// <summary>
        /// Opens the window to move selected items to another group
        /// </summary>
        public static void Open()
        {
            // The return inside the ForEach lambda only ends that group's iteration; once the flag
            // is set to true it stays true.
            var groups = false;
            Settings.Config.CurrentDatabase.BundleGroups.ForEach(itemGroup =>
            {
                if (itemGroup.Bundles.FindAll(x => x.Selected).Count > 0)
                {
                    groups = true;
                    return;
                }
            });
            if (!groups)
            {
                EditorUtility.DisplayDialog("Warning!", "No selected item to move!", "OK");
                return;
            }
            var window = GetWindow<MoveSelectedToGroup>();
            window.titleContent = new GUIContent("Choose the group to move the selected items to");
            window.minSize = new Vector2(344, 144);
        }
        private void CreateGUI()
        {
            var root = rootVisualElement;

            // Single select, with only an Apply button and no add or remove controls.
            GenericListSetup setup = new()
            {
                ShowAddItem = false,
                ShowRemoveButton = false,
                ShowConfirmButton = true,
                ConfirmButtonLabel = "Apply",
                MultiSelect = false
            };
            var genericList = new GenericList(setup);
            var uxml = genericList.GetUxml();
            root.Add(uxml);

            // add bundle groups to genericlist
            Settings.Config.CurrentDatabase.BundleGroups.ForEach(bundleGroup =>
            {
                // Add is called directly, so OnAdd is not raised. A group name that repeats
                // another without regard to case is rejected with a warning.
                genericList.Add(bundleGroup.Name);
            });
            genericList.OnConfirm = listOfGroup =>
            {
                // Apply was pressed with no group checked.
                if (listOfGroup.Count < 1)
                {
                    EditorUtility.DisplayDialog("Warning!", "Choose the group to move the selected items to!", "OK");
                    return;
                }
                // With single select at most one name is checked, so the first entry is the chosen
                // group.
                var DestinationBundleGroup = Settings.Config.CurrentDatabase.GetBundleGroup(listOfGroup[0]);
                if (DestinationBundleGroup is null)
                {
                    EditorUtility.DisplayDialog("Warning!", "Can't find the " + listOfGroup[0] + " group in database" +
                        Environment.NewLine + Settings.CurrentDbPath, "OK");
                    return;
                }
                var DestinationPath = Settings.Config.CurrentDatabase.BundleGroupDirectory(listOfGroup[0]);
                var names = new List<string>();
                Settings.Config.CurrentDatabase.BundleGroups.ForEach(BundleGroup =>
                {
                    // Walks backwards because moved items are removed from this list inside the
                    // loop.
                    for (var i = BundleGroup.Bundles.Count - 1; i >= 0; i--)
                    {
                        var item = BundleGroup.Bundles[i];
                        // Bundles already in the destination group are skipped even if they are
                        // selected.
                        if (item.Selected && DestinationBundleGroup.Name != BundleGroup.Name)
                        {
                            var destPath = Path.Combine(DestinationPath, item.Name);
                            var move = true;
                            string backupPath = null;
                            // On a name clash, answering NO leaves the bundle in its group, still
                            // selected.
                            if (Directory.Exists(destPath))
                            {
                                var dlg = EditorUtility.DisplayDialog("Warning!", "There already exists a bundle named " + item.Name +
                                    " in the destination group " + DestinationBundleGroup.Name + ". Do you want to replace it?", "YES", "NO");
                                if (dlg)
                                {
                                    // Replacing sets the existing folder aside and drops its entry
                                    // once the move succeeds, so the destination never holds two
                                    // bundles with one name.
                                    backupPath = destPath + "~" + Guid.NewGuid().ToString("N");
                                }
                                else
                                {
                                    // The bundle is skipped and no folder is touched.
                                    move = false;
                                }
                            }
                            if (move)
                            {
                                try
                                {
                                    // The existing folder is moved aside first so that the target
                                    // path is free for the bundle folder.
                                    if (backupPath != null)
                                        Directory.Move(destPath, backupPath);
                                    Directory.Move(Settings.Config.CurrentDatabase.BundleDirectory(BundleGroup.Name, item.Name), destPath);
                                }
                                catch (Exception e)
                                {
                                    // The backup is put back only if the destination is still
                                    // empty, that is, when the bundle move itself failed. The
                                    // continue then skips every list update.
                                    if (backupPath != null && Directory.Exists(backupPath) && !Directory.Exists(destPath))
                                        Directory.Move(backupPath, destPath);
                                    EditorUtility.DisplayDialog("Warning!", "Can't move the bundle " + item.Name +
                                        Environment.NewLine + e.Message, "OK");
                                    continue;
                                }
                                // Each report entry has the form "Source\Bundle".
                                names.Add(BundleGroup.Name + '\\' + item.Name);
                                if (backupPath != null)
                                {
                                    // The replaced entry is dropped from the destination list and
                                    // its backup deleted only after the new folder is in place.
                                    DestinationBundleGroup.Bundles.Remove(DestinationBundleGroup.GetBundle(item.Name));
                                    Directory.Delete(backupPath, true);
                                }
                                // The same bundle object moves from the source list to the
                                // destination list, and its Selected flag is not changed.
                                DestinationBundleGroup.Bundles.Add(item);
                                BundleGroup.Bundles.Remove(item);
                            }
                        }
                    }
                });
                // Settings are saved and the tree refreshed only when at least one bundle moved.
                if (names.Count > 0)
                {
                    Settings.Save();
                    DatabaseTree.Refresh();
                    EditorUtility.DisplayDialog("Information", String.Join(Environment.NewLine, names.ToArray()) +
                        Environment.NewLine + "Moved to " + listOfGroup[0] + " group in database" + Environment.NewLine + Settings.CurrentDbPath, "OK");
                }
                else
                {
                    EditorUtility.DisplayDialog("Information", "No bundles moved to " + listOfGroup[0], "OK");
                }
            };
        }
    }
}
