// Stand-in for UIDocument (a MonoBehaviour showing a UXML view: its root is built from visualTreeAsset
// while the component is enabled and dropped when it is disabled), PanelSettings and PanelRaycaster.
// Each frame the shown documents are laid out (GeometryChangedEvent where a box changed).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PanelScaleMode
    {
        ConstantPixelSize = 0,
        ConstantPhysicalSize = 1,
        ScaleWithScreenSize = 2
    }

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

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set => m_PanelSettings = value;
        }

        public float sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        /// <summary>The root of the view; built on first use while the component is enabled, null while it is disabled.</summary>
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
            if (root != null) root.ownPanel = null;
            root = null;
        }

        void Build()
        {
            if (root != null) root.ownPanel = null;
            root = new TemplateContainer(sourceAsset != null ? sourceAsset.name : null) { name = gameObject.name + "-container" };
            root.style.width = Length.Percent(100);
            root.style.height = Length.Percent(100);
            new Panel(root, this);
            sourceAsset?.CloneTree(root);
            if (!enabledDocuments.Contains(this)) enabledDocuments.Add(this);
        }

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

        /// <summary>Makes the rows of collection views that were never built (as the first layout does).</summary>
        internal static void BuildCollections()
        {
            foreach (var document in Shown())
                foreach (var view in document.root.Query<BaseVerticalCollectionView>().ToList())
                    view.BuildIfNeeded();
        }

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
