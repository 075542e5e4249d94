using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// One node of a selection tree: a foldout bound either to a GameObject or to a <see cref="Row"/>.
/// A click on the node raises OnFoldoutClick, a double click OnFoldoutDoubleClick (GameObject
/// nodes) or OnRowDoubleClick (row nodes).
/// </summary>
public class FoldoutController : IDisposable
{
    /// <summary>
    /// A named node of a tree of strings; a row made with a parent is added to its children.
    /// </summary>
    public class Row
    {
        public string name;
        public Row parent;
        public List<Row> children = new List<Row>();

        public Row(string name, Row parent = null)
        {
            this.name = name;
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// The names from the root down to this row, and this row. For the row "Cube" under
        /// "Objects3d" of scene "S1" under "Scenes": ["Scenes", "S1", "Objects3d", "Cube"].
        /// </summary>
        public (List<string>, Row) GetPath()
        {
            List<string> path = new List<string>();
            for (Row row = this; row != null; row = row.parent)
            {
                path.Insert(0, row.name);
            }

            return (path, this);
        }
    }

    /// <summary>
    /// The result of validating a GameObject for the tree. A node that was not validated is
    /// invalid: it can be shown but not selected.
    /// </summary>
    public class Data
    {
        public bool Validated = true;
        public bool IsContainer;
        public bool NeedRenderer;
        public bool HasRenderer;
    }

    private readonly Foldout foldout;
    private readonly Row row;

    public GameObject FoldoutGameObject { get; private set; }
    public bool IsValid { get; private set; }

    public event Action<GameObject> OnFoldoutClick;
    public event Action<GameObject> OnFoldoutDoubleClick;
    public event Action<Row> OnRowDoubleClick;

    public FoldoutController(Foldout foldout, GameObject gameObject, Data data)
    {
        this.foldout = foldout;
        FoldoutGameObject = gameObject;
        IsValid = data == null || data.Validated;
        this.foldout.RegisterCallback<ClickEvent>(OnClick);
    }

    public FoldoutController(Foldout foldout, Row row)
    {
        this.foldout = foldout;
        this.row = row;
        IsValid = true;
        this.foldout.RegisterCallback<ClickEvent>(OnClick);
    }

    private void OnClick(ClickEvent evt)
    {
        // Nested foldouts sit inside their parent, so the click stops at the innermost node.
        evt.StopPropagation();

        if (evt.clickCount > 1)
        {
            if (row != null)
            {
                OnRowDoubleClick?.Invoke(row);
            }
            else
            {
                OnFoldoutDoubleClick?.Invoke(FoldoutGameObject);
            }
            return;
        }

        OnFoldoutClick?.Invoke(FoldoutGameObject);
    }

    /// <summary>
    /// A disabled node is greyed out and can no longer be selected.
    /// </summary>
    public void Enable(bool mode)
    {
        foldout.SetEnabled(mode);
        IsValid = IsValid && mode;
    }

    public void Dispose()
    {
        foldout.UnregisterCallback<ClickEvent>(OnClick);
        OnFoldoutClick = null;
        OnFoldoutDoubleClick = null;
        OnRowDoubleClick = null;
    }
}
