/*
 * Builds a reusable UI Toolkit list from two UXML templates: the list shell and a row template.
 * Each row holds a container, a toggle and a label. GetUxml loads the templates on first use and
 * checks that every named element exists. It shows or hides the add area and the buttons according
 * to GenericListSetup, and wires each button to a private handler. That handler then raises OnAdd,
 * OnRemove or OnConfirm. Add, Clear and Remove work on the Addtext and Body fields that GetUxml
 * sets, so GetUxml must run first. Selection lives in the row toggles, and single-select mode
 * unchecks the other rows.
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
    /// <summary>
    /// Generic UI List Setup Class
    /// </summary>
    public class GenericList
    {
        /// <summary>
        /// Folder that holds both UXML templates, under Define.AssetDirectory.
        /// </summary>
        private readonly string UXML_Path = $"{Define.AssetDirectory}/UXML";
        private const string GenericList_UXML = "GenericList_UXML.uxml";
        private const string GenericItem_UXML = "GenericItem_UXML.uxml";
        private VisualTreeAsset m_UXMLTree;
        private VisualTreeAsset m_UXMLitem;
        private ScrollView Body;
        private TextField Addtext;

        /// <summary>
        /// Background colour of checked rows. UnSelected is captured from a new row's resolved
        /// style.
        /// </summary>
        private readonly Color Selected = new(0.85f, 0.85f, 0.85f);
        /// <summary>
        /// Overwritten each time a row is added, and used to restore rows that are unchecked.
        /// </summary>
        private UnityEngine.Color UnSelected;

        /// <summary>
        /// Generic List Setup
        /// </summary>
        /// <param name="setup">Setup obj</param>
        public GenericList(GenericListSetup setup)
        {
            Setup = setup;
        }
        private GenericListSetup Setup;
        /// <summary>
        /// Set once Start has run, even if a template failed to load, so a missing template is not
        /// loaded again in later GetUxml calls.
        /// </summary>
        private bool Started;

        /// <summary>
        /// Called when the add button is clicked and a valid add field string is entered
        /// </summary>
        public Action<string> OnAdd;

        /// <summary>
        /// Called when the remove button is clicked and at least one item has been selected using the toggle
        /// </summary>
        public Action<List<string>> OnRemove;

        /// <summary>
        /// Called when the confirm button is clicked and at least one item has been selected using the toggle
        /// </summary>
        public Action<List<string>> OnConfirm;

        /// <summary>
        /// Loads the list and row templates and shows a dialog for each one it cannot find.
        /// </summary>
        private void Start()
        {
            var PathUXML = Path.Combine(UXML_Path, GenericList_UXML);
            m_UXMLTree = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(PathUXML);
            if (m_UXMLTree == null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find " + PathUXML + " file", "OK");
            }
            PathUXML = Path.Combine(UXML_Path, GenericItem_UXML);
            m_UXMLitem = AssetDatabase.LoadAssetAtPath<VisualTreeAsset>(PathUXML);
            if (m_UXMLitem == null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find " + PathUXML + " file", "OK");
            }
            Started = true;
        }

        /// <summary>
        /// Get the Visual Element Tree with all generic list controls
        /// </summary>
        public TemplateContainer GetUxml()
        {
            if (!Started)
            {
                Start();
            }
            // A missing list template makes GetUxml return null. A missing row template only fails
            // later, when a row is instantiated.
            if (m_UXMLTree == null)
            {
                return null;
            }
            TemplateContainer UXML = m_UXMLTree.Instantiate();
            // Every named element below is required. If any one is missing, a dialog is shown and
            // null is returned, and any handlers already attached stay on the discarded tree.
            var DbLabel = UXML.Q<Label>("database");
            if (DbLabel is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'database' Label in " + GenericList_UXML, "OK");
                return null;
            }
            DbLabel.text = $"Database: {Settings.CurrentDbPath}";
            DbLabel.style.display = Setup.ShowCurrentDb ? DisplayStyle.Flex : DisplayStyle.None;
            var AddContainer = UXML.Q<VisualElement>("add_container");
            if (AddContainer is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'add_container' VisualElement in " + GenericList_UXML, "OK");
                return null;
            }
            // add_text is required even when the add area is hidden, because Add and Clear write
            // into this field.
            Addtext = AddContainer.Q<TextField>("add_text");
            if (Addtext is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'add_text' TextField in " + GenericList_UXML, "OK");
                return null;
            }
            if (Setup.ShowAddItem)
            {
                var AddButton = AddContainer.Q<Button>("add_button");
                if (AddButton is null)
                {
                    EditorUtility.DisplayDialog("Error!", "Could not find 'add_button' Button in " + GenericList_UXML, "OK");
                    return null;
                }
                var BrowseButton = AddContainer.Q<Button>("browse_button");
                if (BrowseButton is null)
                {
                    EditorUtility.DisplayDialog("Error!", "Could not find 'browse_button' Button in " + GenericList_UXML, "OK");
                    return null;
                }
                Addtext.label = Setup.AddItemLabel;
                if (Setup.ShowFileBrowse)
                {
                    // In browse mode the field cannot be typed into and is filled only through the
                    // folder picker.
                    Addtext.isReadOnly = true;
                    BrowseButton.clicked += OnBrowseButton;
                }
                else
                {
                    BrowseButton.style.display = DisplayStyle.None;
                }
                // OnAdd is raised only when OnAddButton returns a label, that is, when a row was
                // actually added.
                AddButton.clicked += () => 
                {
                    var resultOk = OnAddButton();
                    if (resultOk != null)
                    {
                        OnAdd?.Invoke(resultOk);
                    }
                };
            } else
            {
                AddContainer.style.display = DisplayStyle.None;
            }

            Body = UXML.Q<ScrollView>("body");
            if (Body is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'body' ScrollView in " + GenericList_UXML, "OK");
                return null;
            }

            // remove_button must exist in the template even when it is hidden.
            var RemoveButton = UXML.Q<Button>("remove_button"); 
            if (RemoveButton is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'remove_button' Button in " + GenericList_UXML, "OK");
                return null;
            }

            if (Setup.ShowRemoveButton)
            {
                RemoveButton.text = Setup.RemoveButtonLabel;
                // OnRemove receives the names that were removed, or an empty list when the user
                // answers NO.
                RemoveButton.clicked += () =>
                {
                    var checkedItems = OnRemoveButton();
                    OnRemove?.Invoke(checkedItems); 
                };
            } else
            {
                RemoveButton.style.display = DisplayStyle.None;
            }

            var ConfirmButton = UXML.Q<Button>("confirm_button");
            if (ConfirmButton is null)
            {
                EditorUtility.DisplayDialog("Error!", "Could not find 'confirm_button' Button in " + GenericList_UXML, "OK");
                return null;
            }

            if (Setup.ShowConfirmButton)
            {
                ConfirmButton.text = Setup.ConfirmButtonLabel;
                // OnConfirm is raised on every click, possibly with an empty list, so handlers
                // check the count themselves.
                ConfirmButton.clicked += () =>
                {
                    var checkedItems = OnConfirmButton();
                    OnConfirm?.Invoke(checkedItems);
                };
            } else
            {
                ConfirmButton.style.display = DisplayStyle.None;
            }

            return UXML;
        }

        /// <summary>
        /// Add an item to the list
        /// </summary>
        /// <param name="label">The label of the item to add</param>
        public void Add(string label)
        {
            // Runs the same empty and duplicate checks as the Add button, including its warning
            // dialogs. It does not raise OnAdd, and it empties the field afterwards.
            Addtext.value = label;
            OnAddButton();
            Addtext.value = "";
        }

        /// <summary>
        /// Clear the add field
        /// </summary>
        public void Clear()
        {
            Addtext.value = "";
        }

        /// <summary>
        /// Remove the item with passed label
        /// </summary>
        /// <param name="label">The label of item remove</param>
        public void Remove(string label)
        {
            // Finds the first label in the body whose text matches exactly. It then removes the
            // element two levels above that label, which is the row added to Body.
            var item = Body.Query<Label>().Where(x => x.text == label).First();
            if (item != null)
            {
                Body.Remove(item.parent.parent);
            }
        }
        private void OnBrowseButton()
        {
            // A cancelled picker returns an empty string, which leaves the field unchanged.
            var folder = EditorUtility.OpenFolderPanel("Select Directory", "", "");
            if (folder.Length > 0)
            {
                Addtext.value = folder;
            }
        }
        private string OnAddButton()
        {
            // Body is set only by a GetUxml call that got past the body lookup, so adding rows
            // before that does nothing.
            if (Body is null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(Addtext.value))
            {
                EditorUtility.DisplayDialog("Warning!", "Please fill in " + Addtext.label + " field", "OK");
                return null;
            }
            var items = Body.Query<TemplateContainer>().ToList();
            // The duplicate check ignores case, so "Trees" is rejected when "trees" is already
            // listed.
            if (items.Find(x => Item(x).Item3.text.ToLower() == Addtext.value.ToLower()) != null)
            {
                EditorUtility.DisplayDialog("Warning!", "An element named " + Addtext.value + " already exists in the list", "OK");
                return null;
            }
            TemplateContainer newItem = m_UXMLitem.Instantiate();
            var (container, toggle, label) = Item(newItem);
            // Rows after the first get a one-pixel top border as a separator.
            container.style.borderTopWidth = items.Count == 0 ? 0 : 1;
            UnSelected = container.resolvedStyle.backgroundColor;
            // Registers two change handlers: one enforces single select and one recolours the row.
            toggle.RegisterValueChangedCallback(OnToggleButton);
            toggle.RegisterValueChangedCallback(evt =>
            {
                container.style.backgroundColor = evt.newValue ? Selected : UnSelected;
            });
            // The returned label text is the value OnAdd receives from the Add button.
            label.text = Addtext.text;
            // Clicking the label flips the toggle, which fires both change handlers as if the
            // toggle itself was clicked.
            label.RegisterCallback<ClickEvent>(_ =>
            {
                toggle.value = !toggle.value;
            });
            Body.Add(newItem);
            return label.text;
        }

        /// <summary>
        /// Handle the toggle single select
        /// </summary>
        private void OnToggleButton(ChangeEvent<bool> evt)
        {
            // In single-select mode every other row is unchecked without a notification and
            // recoloured, so only the changed toggle keeps its value.
            if (!Setup.MultiSelect)
            {
                var items = Body.Children().ToList();
                foreach (TemplateContainer item in items)
                {
                    var (container, toggle, label) = Item(item);
                    // currentTarget is the toggle whose value changed, so that row is left alone.
                    if (toggle != evt.currentTarget)
                    {
                        container.style.backgroundColor = UnSelected;
                        toggle.SetValueWithoutNotify(false);
                    }
                }
            }
        }
        private List<string> OnRemoveButton()
        {
            var names = new List<string>();
            var items = new List<Label>();
            // Collects each checked toggle's sibling label named "label"; these rows are removed
            // only after confirmation.
            Body.Query<Toggle>().Where(x => x.value).ToList().ForEach(x =>
            {
                var label = x.parent.Q<Label>("label");
                items.Add(label);
                names.Add(label.text);
            });
            // The dialog lists the checked names, and rows are removed only when the answer is
            // YES.
            if (EditorUtility.DisplayDialog("Warning!", "Are you sure you want to remove the following elements?" + Environment.NewLine +
                String.Join(Environment.NewLine, names.ToArray()), "YES", "NO"))
            {
                items.ForEach(x =>
                {
                    Body.Remove(x.parent.parent);
                });
                return names;
            }
            else
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// Reports the checked names without changing the list.
        /// </summary>
        private List<string> OnConfirmButton()
        {
            var names = new List<string>();
            Body.Query<Toggle>().Where(x => x.value).ToList().ForEach(x =>
            {
                var label = x.parent.Q<Label>("label");
                names.Add(label.text);
            });
            return names;
        }
        /// <summary>
        /// Looks up a row's parts by their element names. A part that is not found comes back null.
        /// </summary>
        private (VisualElement, Toggle, Label) Item(TemplateContainer item)
        {
            return (item.Q<VisualElement>("container"), item.Q<Toggle>("toggle"), item.Q<Label>("label"));
        }
    }
}
