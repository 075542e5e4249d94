// Stand-in for UnityEngine.UIElements.VisualElement: the element tree (hierarchy and content
// container), names and class lists, inline and resolved style, enabled state, focus, tooltip,
// user data, ordering among siblings, the transform, a plain layout (sizes from the style, children
// stacked by flex direction) with its GeometryChangedEvent, and event dispatch.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }

    /// <summary>Position, rotation and scale of an element, on top of its layout.</summary>
    public sealed class ITransform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 scale { get; set; } = Vector3.one;
    }

    public partial class VisualElement : CallbackEventHandler
    {
        public enum MeasureMode
        {
            Undefined = 0,
            Exactly = 1,
            AtMost = 2
        }

        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        VisualElement hierarchyParent;
        IResolvedStyle resolved;
        Rect lastLayout;
        internal Panel ownPanel;
        internal bool isContentContainer;
        internal bool isInternal;
        internal bool repaintPending = true;

        public VisualElement() { }

        public string name { get; set; } = "";
        public IStyle style { get; } = new IStyle();
        public IResolvedStyle resolvedStyle => resolved ?? (resolved = new IResolvedStyle(this));
        public ITransform transform { get; } = new ITransform();
        public string tooltip { get; set; } = "";
        public object userData { get; set; }
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (hierarchyParent == null || hierarchyParent.enabledInHierarchy);
        public Action<MeshGenerationContext> generateVisualContent { get; set; }

        /// <summary>Visibility as set on the element itself; setting it writes style.visibility.</summary>
        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only sets the flag; Unity's SetEnabled also switches the element's disabled
        /// pseudo-state, which :disabled style selectors react to.
        /// </summary>
        public void SetEnabled(bool value) { enabledSelf = value; }

        // ---- classes ----

        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className);
        }

        public void RemoveFromClassList(string className) { classes.Remove(className); }

        public bool ClassListContains(string cls) => classes.Contains(cls);

        // ---- tree ----

        /// <summary>The children as laid out, including an element's own inner parts.</summary>
        public struct Hierarchy : IEquatable<Hierarchy>
        {
            readonly VisualElement owner;

            internal Hierarchy(VisualElement owner) { this.owner = owner; }

            public VisualElement parent => owner.hierarchyParent;
            public int childCount => owner.children.Count;
            public VisualElement this[int index] => owner.children[index];

            public void Add(VisualElement child) => Insert(owner.children.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child.hierarchyParent == owner && owner.children.IndexOf(child) < index) index--;
                child.RemoveFromHierarchy();
                owner.children.Insert(Math.Max(0, Math.Min(index, owner.children.Count)), child);
                child.hierarchyParent = owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.hierarchyParent != owner) throw new ArgumentException("This VisualElement is not my child");
                owner.children.Remove(child);
                child.hierarchyParent = null;
            }

            public void RemoveAt(int index) => Remove(owner.children[index]);

            public void Clear()
            {
                foreach (var child in owner.children) child.hierarchyParent = null;
                owner.children.Clear();
            }
            public IEnumerable<VisualElement> Children() => owner.children.ToArray();

            /// <summary>Two hierarchies are equal when they belong to the same element.</summary>
            public bool Equals(Hierarchy other) => owner == other.owner;
            public override bool Equals(object obj) => obj is Hierarchy h && Equals(h);
            public override int GetHashCode() => owner == null ? 0 : owner.GetHashCode();
            public static bool operator ==(Hierarchy a, Hierarchy b) => a.Equals(b);
            public static bool operator !=(Hierarchy a, Hierarchy b) => !a.Equals(b);
        }

        public Hierarchy hierarchy => new Hierarchy(this);

        /// <summary>Where Add puts children: the element itself, or an inner part (ScrollView, Foldout, ...).</summary>
        public virtual VisualElement contentContainer => this;

        public VisualElement parent => hierarchyParent;

        public int childCount => contentContainer.children.Count;

        public VisualElement this[int index] => contentContainer.children[index];

        public void Add(VisualElement child) => contentContainer.hierarchy.Add(child);

        public void Insert(int index, VisualElement element) => contentContainer.hierarchy.Insert(index, element);

        public void Remove(VisualElement element) => contentContainer.hierarchy.Remove(element);

        public void RemoveAt(int index) => contentContainer.hierarchy.RemoveAt(index);

        public void Clear() => contentContainer.hierarchy.Clear();

        public int IndexOf(VisualElement element) => contentContainer.children.IndexOf(element);

        public IEnumerable<VisualElement> Children() => contentContainer.children.ToArray();

        public void RemoveFromHierarchy()
        {
            hierarchyParent?.hierarchy.Remove(this);
        }

        public void PlaceInFront(VisualElement sibling) => PlaceNear(sibling, 1);

        void PlaceNear(VisualElement sibling, int offset)
        {
            if (sibling == null || sibling.hierarchyParent == null || sibling.hierarchyParent != hierarchyParent)
                throw new ArgumentException("Cannot place an element next to one that is not its sibling");
            var list = hierarchyParent.children;
            list.Remove(this);
            list.Insert(list.IndexOf(sibling) + offset, this);
        }

        // ---- panel, focus and events ----

        public IVisualElementScheduler schedule => FrameScheduler.Instance;

        public IPanel panel
        {
            get
            {
                var e = this;
                while (e.hierarchyParent != null) e = e.hierarchyParent;
                return e.ownPanel;
            }
        }

        public void Focus()
        {
            // Focuses the element whenever it sits under a Panel; Unity's Focus first checks that
            // the element can take focus (focusable, enabled and shown) and sends the focus
            // events.
            if (panel is Panel p) p.focusedElement = this;
        }

        public override void SendEvent(EventBase e) => Dispatcher.Send(this, e);

        /// <summary>What the element itself does with an event after its callbacks (a button's click, ...).</summary>
        internal virtual void ExecuteDefaultAction(EventBase evt) { }

        public void MarkDirtyRepaint() { repaintPending = true; }

        // ---- layout ----

        /// <summary>The element's box in its parent, from the stand-in's plain layout.</summary>
        public Rect layout { get; private set; }

        public Rect worldBound
        {
            get
            {
                var origin = hierarchyParent == null ? Vector2.zero : hierarchyParent.worldBound.position;
                // Adds up only the layout and transform positions of the element and its
                // ancestors; Unity's worldBound also applies their rotation and scale.
                return new Rect(origin.x + layout.x + transform.position.x, origin.y + layout.y + transform.position.y, layout.width, layout.height);
            }
        }

        public Matrix4x4 worldTransform
        {
            get
            {
                var b = worldBound;
                return Matrix4x4.TRS(new Vector3(b.x, b.y, 0), transform.rotation, transform.scale);
            }
        }

        /// <summary>Shown: display not None, visibility not Hidden, and so for all ancestors.</summary>
        internal bool IsShown
        {
            get
            {
                for (var e = this; e != null; e = e.hierarchyParent)
                    if (!e.IsShownSelf) return false;
                return true;
            }
        }

        internal bool IsShownSelf => style.display != DisplayStyle.None && style.visibility != Visibility.Hidden;

        /// <summary>The height of one line of text, or nothing for elements without text.</summary>
        internal virtual Vector2 TextSize() => Vector2.zero;

        /// <summary>Lays out this element in a box of the given width starting at (x, y); returns its size.</summary>
        internal Vector2 Arrange(float x, float y, float availableWidth, float availableHeight)
        {
            if (style.display == DisplayStyle.None)
            {
                layout = new Rect(0, 0, 0, 0);
                return Vector2.zero;
            }
            float width = Resolve(style.width, availableWidth, float.NaN);
            float height = Resolve(style.height, availableHeight, float.NaN);
            bool row = style.flexDirection == FlexDirection.Row || style.flexDirection == FlexDirection.RowReverse;
            float cx = 0, cy = 0, contentWidth = 0, contentHeight = 0;
            float inner = float.IsNaN(width) ? availableWidth : width;
            foreach (var child in children)
            {
                var size = child.Arrange(cx, cy, row ? float.NaN : inner, float.IsNaN(height) ? float.NaN : height);
                if (row)
                {
                    cx += size.x;
                    contentWidth = cx;
                    contentHeight = Math.Max(contentHeight, size.y);
                }
                else
                {
                    cy += size.y;
                    contentHeight = cy;
                    contentWidth = Math.Max(contentWidth, size.x);
                }
            }
            var text = TextSize();
            if (float.IsNaN(width)) width = float.IsNaN(availableWidth) ? Math.Max(contentWidth, text.x) : availableWidth;
            if (float.IsNaN(height)) height = Math.Max(contentHeight, text.y);
            width = Math.Max(width, Resolve(style.minWidth, availableWidth, 0));
            height = Math.Max(height, Resolve(style.minHeight, availableHeight, 0));
            // When left or top is set, it replaces the stacked position outright rather than
            // offsetting it as Unity's relative positioning does; margins, padding, borders, flex
            // grow and shrink, alignment and wrapping are not applied at all, unlike Unity's
            // layout.
            float left = Resolve(style.left, availableWidth, float.NaN), top = Resolve(style.top, availableHeight, float.NaN);
            layout = new Rect(float.IsNaN(left) ? x : left, float.IsNaN(top) ? y : top, width, height);
            return new Vector2(width, height);
        }

        static float Resolve(StyleLength length, float reference, float fallback)
        {
            if (length.keyword != StyleKeyword.Undefined || length.value.IsAuto()) return fallback;
            if (length.value.unit == LengthUnit.Percent) return float.IsNaN(reference) ? fallback : reference * length.value.value / 100;
            return length.value.value;
        }

        /// <summary>After a layout pass: geometry events where the box changed, and the repaint of shown elements.</summary>
        internal void AfterLayout()
        {
            if (layout != lastLayout)
            {
                var evt = GeometryChangedEvent.GetPooled();
                evt.oldRect = lastLayout;
                evt.newRect = layout;
                lastLayout = layout;
                SendEvent(evt);
            }
            if (repaintPending && generateVisualContent != null && IsShownSelf)
            {
                repaintPending = false;
                generateVisualContent(new MeshGenerationContext(this));
            }
            foreach (var child in children.ToArray())
                child.AfterLayout();
        }

        public override string ToString() => $"{GetType().Name} {name}";
    }

    public interface IVisualElementScheduler
    {
        void Execute(Action timerUpdateEvent);
    }

    /// <summary>Runs each scheduled action once, after the current frame.</summary>
    sealed class FrameScheduler : IVisualElementScheduler
    {
        internal static readonly FrameScheduler Instance = new FrameScheduler();

        /// <summary>
        /// Returns nothing and runs the action exactly once after the current frame; Unity's
        /// Execute returns an IVisualElementScheduledItem that can delay, repeat, pause or stop the
        /// action.
        /// </summary>
        public void Execute(Action timerUpdateEvent)
        {
            Action once = null;
            once = () => { StandIn.Host.AfterFrame -= once; timerUpdateEvent(); };
            StandIn.Host.AfterFrame += once;
        }
    }
}
