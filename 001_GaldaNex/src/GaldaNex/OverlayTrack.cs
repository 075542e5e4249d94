/*
 * Builds and owns the UI elements and path spline for one overlay track. The constructor
 * instantiates the overlay document under OverlayController's root, finds the text, rectangle and
 * path elements by name, creates the spline under a shared "Overlay Path" object and hooks
 * DrawCanvas to draw it. Deletion is either immediate, removing the UI and the path object, or
 * deferred by hiding and setting JustDeleted, which Reset clears while restoring ZIndex.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace GaldaNex
{
    public class OverlayTrack
    {
        // ----------------- CONSTRUCTORS ------------------- //
        public OverlayTrack()
        {
            // Without a controller nothing is built and the UI fields stay null.
            if (OverlayController.Instance == null)
            {
                return;
            }

            var root = Resources.Load<VisualTreeAsset>("Documents/OverlayDocument").Instantiate();
            TextScrollView = root.Q<ScrollView>("TextScrollView");
            Label = TextScrollView.Q<Label>("Text");
            Rect = root.Q<VisualElement>("Rect");
            EndRect = root.Q<VisualElement>("EndRect");
            DynamicPath = root.Q<VisualElement>("DynamicPath");
            OverlayController.Instance.Root.Add(root);

            TextScrollView.style.display = DisplayStyle.Flex;
            EndRect.style.backgroundColor = new StyleColor(new Color(0.4f, 0.4f, 0.4f, 0.2f));
            EndRect.style.display = DisplayStyle.None;
            // The track starts hidden until Overlay.Show makes it visible.
            Parent.style.display = DisplayStyle.None;

            // Create the parent GameObject
            var placesTransform = IVE_Main.IVE_ROOT.transform.Find("Overlay Path");
            // Tracks reuse one "Overlay Path" object under the root, created here when it is
            // missing.
            if (!placesTransform)
            {
                var obj = new GameObject("Overlay Path");
                placesTransform = obj.transform;
                placesTransform.SetParent(IVE_Main.IVE_ROOT.transform);
            }

            Path = new Spline("Control Points", "Spline Name", new GameObject("SplineObj").transform, placesTransform);
            var start = new Place();
            Path.AddPoint(start);

            // Set the parent of the Path GameObject
            var points = placesTransform.Find("Control Points");
            // Moves the "Control Points" child into this spline's object, so destroying Path.Obj
            // also removes the points.
            points.SetParent(Path.Obj);
            Path.Obj.transform.SetParent(placesTransform);
            DynamicPath.generateVisualContent += DrawCanvas;
            DynamicPath.MarkDirtyRepaint();
        }

        public void OnCreateTrack()
        {
            JustCreated = true;
        }

        public void OnDeleteTrack()
        {
            Parent.style.display = DisplayStyle.None;
            JustDeleted = true;
        }

        /// <summary>
        /// A forced delete, or a track created since the last Reset, is removed at once; any other
        /// track is only hidden and flagged, so it can be shown again after Reset.
        /// </summary>
        public void Delete(bool force)
        {
            if (force)
            {
                InternalDelete();
            }
            else if (JustCreated)
            {
                InternalDelete();
            }
            else
            {
                OnDeleteTrack();
            }
        }

        void InternalDelete()
        {
            OverlayController.Instance.Root.Remove(Parent);
            UnityEngine.Object.Destroy(Path.Obj.gameObject);
        }

        public void Reset()
        {
            JustCreated = JustDeleted = false;
            ZIndex = OriginalZIndex;
        }


        /// <summary>
        /// Example: ("Intro", "2") names the parent "Intro - Track 2" and the path object "Path of
        /// Intro - Track 2".
        /// </summary>
        public void RenameUI(string timeline, string track)
        {
            var text = timeline + " - Track " + track;

            Parent.name = text;
            if (Path.Obj)
            {
                Path.Obj.name = $"Path of {text}";
            }
        }

        /// <summary>
        /// Sets both values, making index the value Reset restores.
        /// </summary>
        public void SetZIndex(int index)
        {
            OriginalZIndex = ZIndex = index;
        }

        public void DrawCanvas(MeshGenerationContext ctx)
        {
            var painter = ctx.painter2D;
            painter.lineWidth = 2.0f;
            painter.strokeColor = Color.red;
            painter.fillColor = Color.blue;
            
            // Draws the path as about 50 straight segments from the first control point; the last
            // LineTo at t = 1 is needed because adding 0.02 in floats can end the loop just short
            // of 1.
            var step = 0.02f;
            painter.BeginPath();
            painter.MoveTo(Path.Points[0].pos);
            for (var t = step; t <= 1; t += step)
            {
                painter.LineTo(Path.spline.GetPoint(t));
            }
            painter.LineTo(Path.spline.GetPoint(1));
            painter.Stroke();
        }
        
        // ------------------ PROPERTIES ----------------- //
        public Label Label;
        public ScrollView TextScrollView;
        public VisualElement Rect;
        public VisualElement EndRect;
        public VisualElement DynamicPath;
        public int OriginalZIndex { get; protected set; }
        
        public int ZIndex;
        public VisualElement Parent => TextScrollView.parent;
        public bool JustCreated { get; protected set; } = false;
        public bool JustDeleted { get; protected set; } = false;
        public Spline Path = new Spline();
    }
}
