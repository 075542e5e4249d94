// Stand-in for UIDocument (a MonoBehaviour showing a UXML view: its root is built from visualTreeAsset
// while the component is enabled and dropped when it is disabled; documents with the same PanelSettings
// share a panel whose root holds their roots by sorting order), PanelSettings and PanelRaycaster.
// Each frame the shown documents are laid out (GeometryChangedEvent where a box changed); the event
// system asks them whether the pointer is over UI.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject
    {
        public Vector2Int referenceResolution { get; set; } = new Vector2Int(1920, 1080);
        public float scale { get; set; } = 1;
        public float sortingOrder { get; set; }
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
    }

    /// <summary>Lets the scene's event system see the panels; plain data here.</summary>
    public class PanelRaycaster : MonoBehaviour { }

    public class UIDocument : MonoBehaviour
    {
        static readonly List<UIDocument> enabledDocuments = new List<UIDocument>();
        static readonly Dictionary<PanelSettings, Panel> panels = new Dictionary<PanelSettings, Panel>();
        static Panel defaultPanel;

        [SerializeField] VisualTreeAsset sourceAsset;
        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] float m_SortingOrder;
        TemplateContainer root;

        static UIDocument()
        {
            StandIn.Host.Surfaces.Add(new DocumentSurface());
            StandIn.Host.AfterFrame += LayoutAll;
        }

        /// <summary>The view; setting it while enabled builds the root again.</summary>
        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set
            {
                sourceAsset = value;
                if (root != null) Build();
            }
        }

        /// <summary>The settings whose panel shows this document (documents with the same settings share a panel).</summary>
        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set
            {
                m_PanelSettings = value;
                if (root != null) Attach();
            }
        }

        /// <summary>The place among the documents of the same panel: a higher order is drawn above.</summary>
        public float sortingOrder
        {
            get => m_SortingOrder;
            set
            {
                m_SortingOrder = value;
                if (root != null) Attach();
            }
        }

        /// <summary>The root of the view, a child of its panel's root; built on first use while the component is enabled, null while it is disabled.</summary>
        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null && isActiveAndEnabled) Build();
                return root;
            }
        }

        void OnEnable()
        {
            if (root == null) Build();
        }

        void OnDisable()
        {
            enabledDocuments.Remove(this);
            root?.RemoveFromHierarchy();
            root = null;
        }

        void Build()
        {
            root?.RemoveFromHierarchy();
            root = new TemplateContainer { name = gameObject.name + "-container", pickingMode = PickingMode.Ignore };
            root.style.width = Length.Percent(100);
            root.style.height = Length.Percent(100);
            sourceAsset?.CloneTree(root);
            if (!enabledDocuments.Contains(this)) enabledDocuments.Add(this);
            Attach();
        }

        /// <summary>Puts the root in its panel, after the documents of a lower or equal sorting order.</summary>
        void Attach()
        {
            Panel panel;
            if (m_PanelSettings == null) panel = defaultPanel ?? (defaultPanel = new Panel(null));
            else if (!panels.TryGetValue(m_PanelSettings, out panel)) panels[m_PanelSettings] = panel = new Panel(m_PanelSettings);
            root.RemoveFromHierarchy();
            var siblings = panel.visualTree.hierarchy;
            int index = 0;
            while (index < siblings.childCount && DocumentOf(siblings[index])?.sortingOrder <= m_SortingOrder) index++;
            siblings.Insert(index, root);
        }

        static UIDocument DocumentOf(VisualElement r) => enabledDocuments.FirstOrDefault(d => d.root == r);

        /// <summary>The enabled documents with a root, back to front (panel sorting order, then document sorting order).</summary>
        internal static List<UIDocument> Shown()
        {
            enabledDocuments.RemoveAll(d => d == null);
            return enabledDocuments
                .Where(d => d.root != null && d.isActiveAndEnabled)
                .OrderBy(d => d.panelSettings != null ? d.panelSettings.sortingOrder : 0)
                .ThenBy(d => d.sortingOrder)
                .ToList();
        }

        internal VisualElement Root => root;

        /// <summary>
        /// Is the screen point (pixels, origin bottom-left) over an element that takes the pointer in a shown
        /// document of the first display? What the panels' raycasters tell the event system.
        /// </summary>
        internal static bool PointerOver(Vector2 screen)
        {
            foreach (var panel in Shown().Where(d => d.panelSettings == null || d.panelSettings.targetDisplay == 0).Select(d => d.root.panel).Distinct())
                if (panel.Pick(RuntimePanelUtils.ScreenToPanel(panel, new Vector2(screen.x, Screen.height - screen.y))) != null)
                    return true;
            return false;
        }

        /// <summary>Makes the rows of collection views that were never built (as the first layout does).</summary>
        internal static void BuildCollections()
        {
            foreach (var document in Shown())
                foreach (var view in document.root.Query<BaseVerticalCollectionView>().ToList())
                    view.BuildIfNeeded();
        }

        /// <summary>Each document's root covers its panel (the reference resolution, or the screen).</summary>
        static void LayoutAll()
        {
            BuildCollections();
            foreach (var document in Shown())
            {
                var size = document.panelSettings != null
                    ? new Vector2(document.panelSettings.referenceResolution.x, document.panelSettings.referenceResolution.y)
                    : new Vector2(Screen.width, Screen.height);
                document.root.Arrange(0, 0, size.x, size.y);
                document.root.AfterLayout();
            }
        }
    }
}
