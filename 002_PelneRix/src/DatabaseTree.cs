/*
 * Editor window that shows the current database's bundle groups and bundles in a multi-column
 * tree. It lets the user switch database, filter rows, tick bundles, edit descriptions and rename
 * bundles in place, and it runs save, reset, load and delete on the ticked bundles. The tree and
 * the database dropdown are held in static fields, so other code can call Refresh, AddDatabase and
 * RemoveDatabase on an open window; each of these does nothing until CreateGUI has run.
 * Description and tick edits change only the in-memory bundle objects and reach disk through Save.
 * Renames go to ChangeId at once, and deletions remove directories immediately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace PelneRix
{
    public class DatabaseTree : DatabaseWindow
    {
        [MenuItem("LORLELOR_DB/Database/Tree View", false, 10)]
        public static void Open()
        {
            // Settings.Init is retried once when the stored database folder is missing; the window
            // is refused only if the folder is still absent after that.
            if (!Directory.Exists(Settings.CurrentDbPath))
            {
                Settings.Init();
            }

            if (!Directory.Exists(Settings.CurrentDbPath))
            {
                EditorUtility.DisplayDialog("Warning!", "To view the structure of a database, you must have previously performed the datatabase setup", "OK");
                return;
            }
            // GetWindow reuses an already open DatabaseTree instead of creating a second one.
            var window = GetWindow<DatabaseTree>("Database Tree");
            window.minSize = new Vector2(448, 256);
        }


        /// <summary>
        /// Static so that the static Refresh, AddDatabase and RemoveDatabase can reach the open
        /// window's controls; they stay null until CreateGUI runs.
        /// </summary>
        static MultiColumnTreeView TreeView;
        static DropdownField Databases;
        Toggle SelectedFilter;
        ToolbarSearchField SearchFilter;
        VisualElement Changes;


        /// <summary>
        /// Order matters: the UXML must be added to the root before the Init methods query it, and
        /// InitFilters runs before InitTreeView so the ApplyFilter scheduled by the bind callbacks
        /// finds SearchFilter and SelectedFilter already set.
        /// </summary>
        public void CreateGUI()
        {
            var root = rootVisualElement;
            var path = Define.UXML_Asset + "DatabaseTree_UXML.uxml";
            var uxml = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(path);
            VisualElement labelFromUXML = uxml.Instantiate();
            root.Add(labelFromUXML);
            InitDatabases();
            InitFilters();
            InitTreeView();
            InitToolbar();
        }

        /// <summary>
        /// TreeRoots renumbers every id on each call, so ids stored in cell userData are valid only
        /// until the next Refresh, when all rows are rebound.
        /// </summary>
        public static void Refresh()
        {
            if (TreeView == null)
            {
                return;
            }

            TreeView.SetRootItems(TreeRoots);
            TreeView.Rebuild();
        }

        public static void AddDatabase(string path)
        {
            if (Databases != null)
            {
                Databases.choices.Add(path);
            }
        }

        /// <summary>
        /// If the removed path was the one shown, assigning value (not SetValueWithoutNotify) fires
        /// the change callback, which switches Settings to the first remaining database and
        /// refreshes; if no choices remain, the removed path stays as the value.
        /// </summary>
        public static void RemoveDatabase(string path)
        {
            if (Databases != null)
            {
                var onSelected = Databases.value == path;
                Databases.choices.Remove(path);

                if (onSelected && Databases.choices.Count > 0)
                {
                    Databases.value = Databases.choices[0];
                }
            }
        }

        void InitDatabases()
        {
            Databases = rootVisualElement.Q<DropdownField>("Databases");

            if (Databases == null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'Databases' DropdownField in " + rootVisualElement.name, "OK");
                return;
            }

            // Choices are rebuilt from Settings.Config.Databases on every CreateGUI, and the
            // initial value is set without notification so that opening the window does not
            // re-select the database.
            Databases.choices.Clear();

            foreach (var db in Settings.Config.Databases)
            {
                Databases.choices.Add(db.Path);
            }

            Databases.SetValueWithoutNotify(Settings.CurrentDbPath);
            Databases.RegisterValueChangedCallback(evt =>
            {
                if (Settings.SetCurrentDatabase(evt.newValue))
                {
                    Refresh();
                }
                else
                {
                    EditorUtility.DisplayDialog("Error!", "Could not find Database " + evt.newValue, "OK");
                    // The previous value is restored without notification so that the revert does
                    // not run this callback again.
                    Databases.SetValueWithoutNotify(evt.previousValue);
                }
            });
        }

        void InitFilters()
        {
            var Toolbar = rootVisualElement.Q<VisualElement>("filter");

            SelectedFilter = Toolbar.Q<Toggle>("selected_filter");
            SearchFilter = Toolbar.Q<ToolbarSearchField>("search_filter");

            SelectedFilter.RegisterValueChangedCallback(_ =>
            {
                ApplyFilter();
            });

            SearchFilter.RegisterValueChangedCallback(_ =>
            {
                ApplyFilter();
            });
        }

        void InitTreeView()
        {
            TreeView = rootVisualElement.Q<MultiColumnTreeView>();
            TreeView.SetRootItems(TreeRoots);

            // Cells are recycled between rows, so each bindCell resets what it set for the other
            // item kind and unregisters a handler before registering it, which keeps exactly one
            // handler per cell.
            TreeView.columns["name"].makeCell = () => new Label();
            TreeView.columns["selected"].makeCell = () => new Toggle();
            TreeView.columns["description"].makeCell = () => new TextField();

            TreeView.columns["name"].bindCell = (element, index) =>
            {
                element.parent.parent.style.alignItems = Align.Center;

                var Name = element as Label;
                var item = TreeView.GetItemDataForIndex<IBundleOrGroup>(index);

                if (item is Bundle)
                {
                    Name.tooltip = "Double click to Edit";
                    // The row index lets NameCallback find the bundle and its parent group; group
                    // rows clear it and drop the handler, so double-clicking a group name does
                    // nothing.
                    Name.userData = index;
                    Name.UnregisterCallback<ClickEvent>(NameCallback);
                    Name.RegisterCallback<ClickEvent>(NameCallback);
                }
                else
                {
                    Name.tooltip = null;
                    Name.userData = null;
                    Name.UnregisterCallback<ClickEvent>(NameCallback);
                }

                Name.text = item.Name;
                // Filtering is deferred until after binding because ApplyFilter changes display on
                // row elements, which exist only for rows that are currently realised.
                TreeView.schedule.Execute(ApplyFilter);
            };

            TreeView.columns["selected"].bindCell = (element, index) =>
            {
                element.parent.parent.style.alignItems = Align.Center;

                var Selected = element as Toggle;
                var item = TreeView.GetItemDataForIndex<IBundleOrGroup>(index);

                // Group rows hide the toggle and return before touching its callback or userData.
                if (item is BundleGroup)
                {
                    Selected.style.display = DisplayStyle.None;
                    return;
                }

                Selected.style.display = DisplayStyle.Flex;
                Selected.style.alignSelf = Align.Center;
                Selected.SetValueWithoutNotify((item as Bundle).Selected);
                Selected.UnregisterValueChangedCallback(SelectedCallback);
                Selected.RegisterValueChangedCallback(SelectedCallback);
                // The id is stored here, not the index, because SelectedCallback looks the item up
                // by id.
                Selected.userData = TreeView.GetIdForIndex(index);
            };

            TreeView.columns["description"].bindCell = (element, index) =>
            {
                var Description = element as TextField;
                var item = TreeView.GetItemDataForIndex<IBundleOrGroup>(index);

                if (item is BundleGroup)
                {
                    Description.style.display = DisplayStyle.None;
                    return;
                }

                Description.style.display = DisplayStyle.Flex;
                // SetValueWithoutNotify keeps rebinding from firing DescriptionCallback and
                // writing the same text back.
                Description.SetValueWithoutNotify((item as Bundle).Description);
                Description.UnregisterValueChangedCallback(DescriptionCallback);
                Description.RegisterValueChangedCallback(DescriptionCallback);
                Description.userData = TreeView.GetIdForIndex(index);
            };

            TreeView.showAlternatingRowBackgrounds = AlternatingRowBackground.All;
            TreeView.selectionType = SelectionType.None;
            TreeView.columns["selected"].resizable = false;
            TreeView.columns["name"].width = 200;
        }

        private void NameCallback(ClickEvent evt)
        {
            // Only clicks with a clickCount above 1, meaning double-clicks, start editing; single
            // clicks are ignored.
            if (evt.clickCount > 1)
            {
                var Name = evt.currentTarget as Label;

                // The bundle and, through its parent id, its group are captured now because the
                // key handler needs their names as they are before the rename.
                var item = TreeView.GetItemDataForIndex<Bundle>((int)Name.userData);
                var parentId = TreeView.GetParentIdForIndex((int)Name.userData);
                var group = TreeView.GetItemDataForId<BundleGroup>(parentId);

                // The TextField is added to the label's parent while the label is hidden; the key
                // handler finds the label again through field.parent.
                var EditText = new TextField { value = Name.text };

                EditText.RegisterCallback<KeyDownEvent>(evt =>
                {
                    if (evt.keyCode == KeyCode.Escape || evt.keyCode == KeyCode.Return)
                    {
                        var field = evt.currentTarget as TextField;
                        var label = field.parent.Q<Label>();

                        if (evt.keyCode == KeyCode.Return)
                        {
                            label.text = field.value;
                            // item.Name still holds the old name here, so GetDbContent receives
                            // the old group and bundle names; assigning item.Name first would pass
                            // the new name instead.
                            Settings.Config.CurrentDatabase.GetDbContent(group.Name, item.Name).ChangeId(field.value);
                            item.Name = field.value;
                        }

                        // Both Escape and Return remove the field and show the label again, but
                        // only Return keeps the new text; other keys are left to the text field.
                        field.parent.Remove(field);
                        label.style.display = DisplayStyle.Flex;
                    }
                });

                Name.parent.Add(EditText);
                Name.style.display = DisplayStyle.None;

                EditText.tooltip = "Esc to cancel, Return to confirm";
                EditText.Focus();
            }
        }

        private void DescriptionCallback(ChangeEvent<string> evt)
        {
            var txt = evt.currentTarget as VisualElement;
            // Only the in-memory Description changes here; Save writes it to the content XML later
            // if it differs.
            TreeView.GetItemDataForId<IBundleOrGroup>((int)txt.userData).Description = evt.newValue;
        }

        private void SelectedCallback(ChangeEvent<bool> evt)
        {
            var txt = evt.currentTarget as VisualElement;

            var item = TreeView.GetItemDataForId<IBundleOrGroup>((int)txt.userData);

            if (item is Bundle)
            {
                (item as Bundle).Selected = evt.newValue;
            }
            else if (item is BundleGroup)
            {
                (item as BundleGroup).Selected = evt.newValue;
                // Rebuild makes every row rebind, so each toggle reads Selected from the model
                // again after a group change.
                TreeView.Rebuild();
            }

            // ApplyFilter runs afterwards so that the selected-only filter hides a bundle as soon
            // as it is unticked.
            ApplyFilter();
        }

        void InitToolbar()
        {
            var Toolbar = rootVisualElement.Q<Toolbar>("toolbar");

            var DatabaseMenu = Toolbar.Q<ToolbarMenu>("database_menu"); DatabaseMenu.Children().Last().style.visibility = Visibility.Hidden;
            DatabaseMenu.menu.AppendAction("Manage Bundle Groups", a => {
                BundleGroupSetup.Open();
            }, DropdownMenuAction.AlwaysEnabled);
            DatabaseMenu.menu.AppendAction("Save", a => {
                Save();
            }, DropdownMenuAction.AlwaysEnabled);
            DatabaseMenu.menu.AppendAction("Reset", a => {
                Reset();
            }, DropdownMenuAction.AlwaysEnabled);

            var BundlesMenu = Toolbar.Q<ToolbarMenu>("bundles_menu"); BundlesMenu.Children().Last().style.visibility = Visibility.Hidden;
            BundlesMenu.menu.AppendAction("Load Selected", a => {
                LoadSelected();
            }, DropdownMenuAction.AlwaysEnabled);
            BundlesMenu.menu.AppendAction("Delete Selected", a => {
                RemoveSelected();
            }, DropdownMenuAction.AlwaysEnabled);
            BundlesMenu.menu.AppendAction("Move Selected to Group", a => {
                MoveSelectedToGroup.Open();
            }, DropdownMenuAction.AlwaysEnabled);

            var ViewMenu = Toolbar.Q<ToolbarMenu>("view_menu"); ViewMenu.Children().Last().style.visibility = Visibility.Hidden;
            ViewMenu.menu.AppendAction("Expand All", a => {
                TreeView.ExpandAll();
            }, DropdownMenuAction.AlwaysEnabled);
            ViewMenu.menu.AppendAction("Collapse All", a => {
                TreeView.CollapseAll();
            }, DropdownMenuAction.AlwaysEnabled);
            ViewMenu.menu.AppendAction("Select All", a => {
                SelectAll(true);
            }, DropdownMenuAction.AlwaysEnabled);
            ViewMenu.menu.AppendAction("Deselect All", a => {
                SelectAll(false);
            }, DropdownMenuAction.AlwaysEnabled);

            // These buttons repeat the Database menu's Manage Bundle Groups, Save and Reset
            // actions.
            Toolbar.Q<Button>("group_button").clicked += () => { BundleGroupSetup.Open(); };
            Toolbar.Q<Button>("save_button").clicked += () => { Save(); };
            Toolbar.Q<Button>("reset_button").clicked += () => { Reset(); };

            // Update tints this indicator element.
            Changes = Toolbar.Q<VisualElement>("changes");
        }

        /// <summary>
        /// Walks the current database's stored groups and bundles rather than the tree. The order
        /// therefore follows the model, not the sorted view, and bundles hidden by a filter still
        /// count. An empty list means nothing is ticked.
        /// </summary>
        public List<(string groupName, string bundleName)> GetSelected()
        {
            var list = new List<(string groupName, string bundleName)>();

            foreach (var group in Settings.Config.CurrentDatabase.BundleGroups)
                foreach (var bundle in group.Bundles)
                    if (bundle.Selected)
                        list.Add((group.Name, bundle.Name));

            return list;
        }


        void Save()
        {
            // Settings are saved first. Each bundle's content is then rewritten only when its
            // stored description differs from the in-memory one, so untouched bundles keep their
            // files as they are.
            Settings.Save();

            foreach (var group in Settings.Config.CurrentDatabase.BundleGroups)
            {
                foreach(var bundle in group.Bundles)
                {
                    var content = Settings.Config.CurrentDatabase.GetDbContent(group.Name, bundle.Name);

                    if (bundle.Description != content.description)
                    {
                        content.description = bundle.Description;
                        content.WriteXml();
                    }
                }
            }
        }

        void LoadSelected()
        {
            // Builds one line per selected bundle from the tuple's ToString, for example "Loaded
            // (Props, Crate)". With nothing selected, the dialog still opens with empty text.
            var msg = "";

            foreach (var item in GetSelected())
            {
                var groupName = item.groupName;
                var bundleName = item.bundleName;

                var obj = Settings.Config.CurrentDatabase.LoadBundle(groupName, bundleName);

                if (obj != null)
                {
                    msg += $"Loaded {item}";
                }
                else
                {
                    msg += $"Error loading {item}";
                }
                msg += Environment.NewLine;
            }

            EditorUtility.DisplayDialog("Information", msg, "OK");
        }

        void RemoveSelected()
        {
            var selected = GetSelected();

            if (selected.Count == 0)
            {
                EditorUtility.DisplayDialog("Information", "No bundles selected!", "OK");
                return;
            }

            // The confirmation lists each selected (group, bundle) tuple on its own line.
            var sel = EditorUtility.DisplayDialog("Warning!", $"Are you sure you want to delete the following bundles?{Environment.NewLine}{string.Join(Environment.NewLine, selected.ToArray())}", "YES", "NO");

            if (sel)
            {
                // GetSelected returns a new list, so removing bundles from group.Bundles inside
                // this loop does not disturb the enumeration; each bundle directory is deleted
                // recursively before its entry leaves the model.
                foreach (var item in GetSelected())
                {
                    var groupName = item.groupName;
                    var bundleName = item.bundleName;

                    var group = Settings.Config.CurrentDatabase.GetBundle(groupName, bundleName);

                    if (group != null)
                    {
                        Directory.Delete(Settings.Config.CurrentDatabase.BundleDirectory(groupName, bundleName), true);
                        Settings.Config.CurrentDatabase.GetBundleGroup(groupName).Bundles.Remove(group);
                    }
                }
            }

            // Refresh runs whether or not the deletion was confirmed.
            Refresh();
        }

        void Reset()
        {
            if (TreeView == null)
            {
                return;
            }

            // The current database is captured before Settings.Init and selected again afterwards,
            // so a reset stays on the same database before the tree is rebuilt.
            var currentDatabase = Settings.Config.CurrentDatabase;
            Settings.Init();
            Settings.SetCurrentDatabase(currentDatabase);
            Refresh();
        }

        /// <summary>
        /// The editor calls this repeatedly while the window is open. The indicator is red while
        /// Settings.Changes is set and green otherwise, and Changes stays null until InitToolbar
        /// has run.
        /// </summary>
        private void Update()
        {
            if (Changes != null)
            {
                Changes.style.unityBackgroundImageTintColor = Settings.Changes ? Color.red : Color.green;
            }
        }

        void SelectAll(bool mode)
        {
            // Root ids belong to groups only, because TreeRoots puts bundles beneath their groups;
            // Selected is therefore set on groups, and Rebuild then rebinds every row to show the
            // result.
            var roots = TreeView.GetRootIds();

            foreach (var item in roots)
            {
                var group = TreeView.GetItemDataForId<IBundleOrGroup>(item) as BundleGroup;
                group.Selected = mode;
            }

            TreeView.Rebuild();

            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // A search that is empty after trimming disables the search rule; IndexOf with an
            // empty string also returns 0, so every bundle would match anyway.
            var search = SearchFilter.value.Trim();

            // Rows whose root element is null, because they are not currently realised, are
            // skipped; bindCell schedules ApplyFilter again when they are bound.
            for (int i = 0; i < TreeView.GetTreeCount(); i++)
            {
                var item = TreeView.GetItemDataForIndex<IBundleOrGroup>(i);

                if (item is Bundle)
                {
                    var element = TreeView.GetRootElementForIndex(i);

                    if (element != null)
                    {
                        // Matching is a case-insensitive substring test on name or description: a
                        // search for "tex" keeps a bundle named "Textures". Description must be
                        // non-null for this call.
                        var nameHasFilter = item.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
                        var descriptionHasFilter = item.Description.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
                        var hasSearch = search.Length > 0;
                        var hasSelected = SelectedFilter.value;

                        // The search rule is checked before the selected-only rule, and a bundle
                        // is shown only if it passes both. Group rows are always shown, even when
                        // every bundle under them is hidden.
                        if (hasSearch && !nameHasFilter && !descriptionHasFilter)
                        {
                            element.style.display = DisplayStyle.None;
                        }
                        else if (hasSelected && !item.Selected)
                        {
                            element.style.display = DisplayStyle.None;
                        }
                        else
                        {
                            element.style.display = DisplayStyle.Flex;
                        }
                    }
                }
                else
                {
                    var element = TreeView.GetRootElementForIndex(i);

                    if (element != null)
                    {
                        element.style.display = DisplayStyle.Flex;
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Closing the window with unsaved changes gives one save prompt; answering NO closes
            // without saving.
            if (Settings.Changes)
            {
                if (EditorUtility.DisplayDialog("Warning!", "Do you want to save the changes made to" + Environment.NewLine + Settings.CurrentDbPath + "?", "YES", "NO"))
                {
                    Save();
                }
            }
        }
    }
}
