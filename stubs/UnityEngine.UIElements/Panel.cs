// Stand-in for the UnityEngine.UIElements panel: IPanel (the root of a shown document, picking the
// element under a point), RuntimePanelUtils, MouseCaptureController, and MeshGenerationContext with a
// Painter2D that takes the drawing calls and draws nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
        VisualElement Pick(Vector2 point);
    }

    /// <summary>
    /// The panel of one PanelSettings: its root holds the roots of the documents that use those settings,
    /// back to front by the documents' sorting order.
    /// </summary>
    sealed class Panel : IPanel
    {
        public Panel(PanelSettings settings) : this(new VisualElement { name = (settings != null ? settings.name : "") + "-panel-root" }, settings) { }

        Panel(VisualElement root, PanelSettings settings)
        {
            Settings = settings;
            visualTree = root;
            root.ownPanel = this;
        }

        public VisualElement visualTree { get; }
        public PanelSettings Settings { get; }
        public VisualElement focusedElement;

        /// <summary>The front-most shown element under <paramref name="point"/> that takes the pointer (a hidden element hides its children).</summary>
        public VisualElement Pick(Vector2 point) => Pick(visualTree, point);

        static VisualElement Pick(VisualElement element, Vector2 point)
        {
            if (!element.IsShownSelf) return null;
            foreach (var child in element.hierarchy.Children().Reverse())
            {
                var hit = Pick(child, point);
                if (hit != null) return hit;
            }
            return element.pickingMode == PickingMode.Position && element.worldBound.Contains(point) ? element : null;
        }
    }

    public static class RuntimePanelUtils
    {
        /// <summary>Screen pixels to panel units: the panel covers the screen at its reference width (scaled with
        /// the screen size), divided by the panel scale.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition)
        {
            var settings = (panel as Panel)?.Settings;
            float scale = settings == null || settings.scale <= 0 ? 1 : settings.scale;
            if (settings != null && settings.referenceResolution.x > 0) scale *= (float)Screen.width / settings.referenceResolution.x;
            return screenPosition / scale;
        }
    }

    public static class MouseCaptureController
    {
        static IEventHandler captured;
        public static bool HasMouseCapture(this IEventHandler handler) => handler != null && captured == handler;
        public static void CaptureMouse(this IEventHandler handler) { captured = handler; }

        public static void ReleaseMouse(this IEventHandler handler)
        {
            if (captured == handler) captured = null;
        }
    }

    public class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement element)
        {
            visualElement = element;
        }

        public VisualElement visualElement { get; }
        public Painter2D painter2D { get; } = new Painter2D();
    }

    /// <summary>Vector drawing: takes the calls and draws nothing.</summary>
    public class Painter2D
    {
        public float lineWidth { get; set; } = 1;
        public Color strokeColor { get; set; } = Color.black;
        public Color fillColor { get; set; } = Color.white;

        public void BeginPath() { }
        public void MoveTo(Vector2 pos) { }
        public void LineTo(Vector2 pos) { }
        public void Stroke() { }
    }
}
