// Stand-in for the UnityEngine.UIElements collection views: ListView (items made and bound by the
// program's makeItem/bindItem, a click selects a row, a double-click chooses it) and MultiColumnTreeView
// with TreeViewItemData<T> and its Columns (rows of cells made and bound per column, expand/collapse).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum SelectionType
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public enum AlternatingRowBackground
    {
        None = 0,
        ContentOnly = 1,
        All = 2
    }

    /// <summary>Rows in an inner container; a click on a row selects it, a double-click chooses it.</summary>
    public abstract class BaseVerticalCollectionView : VisualElement
    {
        /// <summary>
        /// Rows sit straight in this container under the view; in Unity they sit in the content
        /// container of an inner ScrollView.
        /// </summary>
        protected readonly VisualElement rowContainer = new VisualElement { name = "unity-content-container", isContentContainer = true };
        protected readonly List<VisualElement> rows = new List<VisualElement>();
        bool built;
        int selected = -1;

        protected BaseVerticalCollectionView()
        {
            hierarchy.Add(rowContainer);
            RegisterCallback<ClickEvent>(OnClick);
        }

        public SelectionType selectionType { get; set; } = SelectionType.Single;

        public event Action<IEnumerable<object>> selectionChanged;
        public event Action<IEnumerable<object>> itemsChosen;

        internal abstract int ItemCount { get; }
        internal abstract object ItemAt(int index);
        internal abstract VisualElement MakeRow(int index);

        /// <summary>Makes and binds every row again.</summary>
        public void Rebuild()
        {
            built = true;
            rowContainer.Clear();
            rows.Clear();
            // Every item gets its own row here; Unity's view makes and binds only enough rows for
            // the visible items and reuses them as it scrolls.
            for (int i = 0; i < ItemCount; i++)
            {
                var row = MakeRow(i);
                rows.Add(row);
                rowContainer.Add(row);
            }
            if (selected >= ItemCount) selected = -1;
        }

        internal void BuildIfNeeded()
        {
            if (!built) Rebuild();
        }

        internal void SetSelection(int index)
        {
            if (selectionType == SelectionType.None || index == selected) return;
            // Only one item is ever selected here, even when selectionType is Multiple, which in
            // Unity allows several.
            selected = index >= 0 && index < ItemCount ? index : -1;
            selectionChanged?.Invoke(selected < 0 ? new object[0] : new[] { ItemAt(selected) });
        }

        /// <summary>Selects the row whose item reads as <paramref name="text"/> (the <c>set</c> command).</summary>
        internal bool SelectByText(string text)
        {
            for (int i = 0; i < ItemCount; i++)
                if (Convert.ToString(ItemAt(i)) == text)
                {
                    SetSelection(i);
                    return true;
                }
            return false;
        }

        void OnClick(ClickEvent evt)
        {
            var row = evt.target as VisualElement;
            while (row != null && row.parent != rowContainer) row = row.parent;
            int index = row == null ? -1 : rows.IndexOf(row);
            if (index < 0) return;
            SetSelection(index);
            if (evt.clickCount == 2 && selectionType != SelectionType.None) itemsChosen?.Invoke(new[] { ItemAt(index) });
        }
    }

    public class ListView : BaseVerticalCollectionView
    {
        public ListView() { }

        /// <summary>
        /// itemHeight is ignored here; Unity's constructor uses it as the fixed item height.
        /// </summary>
        public ListView(IList itemsSource, float itemHeight = -1, Func<VisualElement> makeItem = null, Action<VisualElement, int> bindItem = null)
        {
            this.itemsSource = itemsSource;
            this.makeItem = makeItem;
            this.bindItem = bindItem;
        }

        public IList itemsSource { get; set; }
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }

        internal override int ItemCount => itemsSource?.Count ?? 0;
        internal override object ItemAt(int index) => itemsSource[index];

        /// <summary>Without makeItem and bindItem a row is a label with the item's text.</summary>
        internal override VisualElement MakeRow(int index)
        {
            var element = makeItem != null ? makeItem() : new Label();
            if (bindItem != null) bindItem(element, index);
            else if (element is Label label) label.text = Convert.ToString(itemsSource[index]);
            return element;
        }
    }

    public struct TreeViewItemData<T>
    {
        readonly List<TreeViewItemData<T>> childList;

        public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
        {
            this.id = id;
            this.data = data;
            childList = children ?? new List<TreeViewItemData<T>>();
        }

        public int id { get; }
        public T data { get; }
        public IEnumerable<TreeViewItemData<T>> children => childList ?? new List<TreeViewItemData<T>>();
    }

    /// <summary>One column of a multi-column view: its cells are made by makeCell and bound by bindCell.</summary>
    public class Column
    {
        public string name { get; set; }
        public string title { get; set; }
        public Length width { get; set; }
        public bool resizable { get; set; } = true;
        public Func<VisualElement> makeCell { get; set; }
        public Action<VisualElement, int> bindCell { get; set; }
    }

    public class Columns : IEnumerable<Column>
    {
        readonly List<Column> list = new List<Column>();
        public Column this[string name] => list.FirstOrDefault(c => c.name == name);

        public void Add(Column column) => list.Add(column);
        public IEnumerator<Column> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    /// <summary>A tree of items shown as rows (children under expanded items), one cell per column.</summary>
    public class MultiColumnTreeView : BaseVerticalCollectionView
    {
        sealed class Node
        {
            public int Id, ParentId;
            public object Data;
            public List<Node> Children = new List<Node>();
        }

        readonly List<Node> roots = new List<Node>();
        readonly Dictionary<int, Node> nodes = new Dictionary<int, Node>();
        readonly HashSet<int> expanded = new HashSet<int>();
        List<Node> shownNodes = new List<Node>();

        public Columns columns { get; } = new Columns();
        public AlternatingRowBackground showAlternatingRowBackgrounds { get; set; }

        public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
        {
            roots.Clear();
            nodes.Clear();
            foreach (var item in rootItems) roots.Add(Convert(item, -1));
            expanded.RemoveWhere(id => !nodes.ContainsKey(id));
            Refresh();
        }

        Node Convert<T>(TreeViewItemData<T> item, int parentId)
        {
            var node = new Node { Id = item.id, ParentId = parentId, Data = item.data };
            nodes[item.id] = node;
            foreach (var child in item.children) node.Children.Add(Convert(child, item.id));
            return node;
        }

        void Refresh()
        {
            shownNodes = new List<Node>();
            void Walk(IEnumerable<Node> list)
            {
                foreach (var n in list)
                {
                    shownNodes.Add(n);
                    if (expanded.Contains(n.Id)) Walk(n.Children);
                }
            }
            Walk(roots);
        }

        public void ExpandAll()
        {
            foreach (var id in nodes.Keys) expanded.Add(id);
            Refresh();
            Rebuild();
        }

        public void CollapseAll()
        {
            expanded.Clear();
            Refresh();
            Rebuild();
        }

        public int GetTreeCount() => shownNodes.Count;
        public IEnumerable<int> GetRootIds() => roots.Select(r => r.Id).ToList();
        public int GetIdForIndex(int index) => index >= 0 && index < shownNodes.Count ? shownNodes[index].Id : -1;
        public int GetParentIdForIndex(int index) => index >= 0 && index < shownNodes.Count ? shownNodes[index].ParentId : -1;
        public T GetItemDataForIndex<T>(int index) => (T)shownNodes[index].Data;
        public T GetItemDataForId<T>(int id) => (T)nodes[id].Data;
        public VisualElement GetRootElementForIndex(int index) => index >= 0 && index < rows.Count ? rows[index] : null;

        internal override int ItemCount => shownNodes.Count;
        internal override object ItemAt(int index) => shownNodes[index].Data;

        internal override VisualElement MakeRow(int index)
        {
            // Rows get no indent or expand arrow here, so only ExpandAll and CollapseAll change
            // which items are shown; in Unity, each tree row carries a toggle that expands its
            // item.
            var row = new VisualElement();
            row.style.flexDirection = FlexDirection.Row;
            foreach (var column in columns)
            {
                // Each cell sits in a container of its column inside the row, and is bound once placed there;
                // a cell without a name of its own takes its column's, so the UI commands can name it.
                var cell = column.makeCell != null ? column.makeCell() : new Label();
                if (string.IsNullOrEmpty(cell.name)) cell.name = column.name;
                var container = new VisualElement();
                container.Add(cell);
                row.Add(container);
                column.bindCell?.Invoke(cell, index);
            }
            return row;
        }
    }
}
