/*
 * Mirrors every overlay track from all scenes' timelines onto this player-facing UI document and
 * copies their styles each fixed step. Awake keeps one PlayerOverlay. Start waits for setup,
 * builds one OverlayUI per overlay track through UpdateOverlay, and then follows the active scene
 * id through the controller's OnSceneChanged event. FixedUpdate refreshes only the OverlayUIs
 * whose SceneId matches that id, so overlays of other scenes stay attached with their last copied
 * styles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerOverlay : MonoBehaviour
{
    [SerializeField] protected UIDocument document;
    /// <summary>
    /// Each entry's element hangs under Root, so entries must be removed through Delete before the
    /// list is cleared, as UpdateOverlay does.
    /// </summary>
    readonly List<OverlayUI> overlayUIs = new();
    string currentSceneId;

    public VisualElement Root => document.rootVisualElement;
    public PanelSettings OverlayPanel => document.panelSettings;
    public static PlayerOverlay Instance { get; private set; }

    protected void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // This destroys only the duplicate component, not its GameObject, and Instance keeps
            // pointing to the first one.
            Destroy(this);
            return;
        }
        else
            Instance = this;
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // UpdateOverlay reads IVE_Main.manager and the subscription below reads
        // PlayerAction.Instance.controller, so neither may run before both flags are set.
        yield return new WaitUntil(() => IVE_Main.Initialized && PlayerAction.Instance.Started);
        // A sorting order of -1 draws this panel beneath panels with a higher sorting order.
        OverlayPanel.sortingOrder = -1;
        UpdateOverlay();
        // The handler only stores the id and rebuilds nothing, so tracks added later appear only
        // after another UpdateOverlay call.
        PlayerAction.Instance.controller.OnSceneChanged += (scene) =>
        {
            currentSceneId = scene;
        };
    }

    /// <summary>
    /// Tears down every existing copy, then rebuilds. For example, two scenes holding 1 and 2
    /// overlay tracks give three OverlayUIs, each tagged with its scene's id.
    /// </summary>
    public void UpdateOverlay()
    {
        foreach (var ui in overlayUIs)
            ui.Delete();
        overlayUIs.Clear();
        foreach (var s in IVE_Main.manager.Scenes)
        {
            foreach (var t in s.Timelines)
            {
                foreach (var l in t.Tracks)
                {
                    if (l.Type == GaldaNex.TrackType.Overlay)
                        overlayUIs.Add(new OverlayUI(s.id, l.TrackOverlay));
                }
            }
        }
        // Resyncs the active id, which is null when the manager has no current scene.
        currentSceneId = IVE_Main.manager.GetCurrentScene()?.id;
    }

    void FixedUpdate()
    {
        foreach (var s in overlayUIs)
        {
            if (s.SceneId == currentSceneId)
                s.Update();
        }
    }

    public class OverlayUI
    {
        public Label Label;
        public VisualElement Rect;
        public ScrollView TextScrollView;
        public GaldaNex.OverlayTrack Overlay;
        public string SceneId;

        public OverlayUI(string sceneId, GaldaNex.OverlayTrack overlay)
        {
            SceneId = sceneId;
            Overlay = overlay;
            // Each call instantiates a fresh copy of the template. EndRect and DynamicPath are
            // removed, so only Rect and the text scroll view are shown.
            var overlayDoc = Resources.Load<VisualTreeAsset>($"Documents/OverlayDocument").Instantiate();
            TextScrollView = overlayDoc.Q<ScrollView>("TextScrollView");
            Label = TextScrollView.Q<Label>("Text");
            Rect = overlayDoc.Q<VisualElement>("Rect");
            overlayDoc.Remove(overlayDoc.Q<VisualElement>("EndRect"));
            overlayDoc.Remove(overlayDoc.Q<VisualElement>("DynamicPath"));
            Instance.Root.Add(overlayDoc);
        }

        /// <summary>
        /// Delete removes this element from Root, so TextScrollView must sit directly in the
        /// instantiated document.
        /// </summary>
        VisualElement Parent => TextScrollView.parent;

        public void Delete()
        {
            Instance.Root.Remove(Parent);
        }

        public void Update()
        {
            var overlayRect = Overlay.Rect;
            var overlayTextScrollView = Overlay.TextScrollView;
            var overlayLabel = Overlay.Label;

            Rect.style.top = overlayRect.style.top;
            Rect.style.left = overlayRect.style.left;
            Rect.style.width = overlayRect.style.width;
            Rect.style.height = overlayRect.style.height;
            Rect.style.rotate = overlayRect.style.rotate;
            Rect.style.backgroundColor = overlayRect.style.backgroundColor;
            Rect.style.backgroundImage = new StyleBackground(overlayRect.style.backgroundImage.value);
            Rect.style.backgroundPositionX = overlayRect.style.backgroundPositionX;
            Rect.style.backgroundPositionY = overlayRect.style.backgroundPositionY;
            Rect.style.backgroundSize = overlayRect.style.backgroundSize;
            // All four sides take the source's bottom color and top width, so per-side borders on
            // the source collapse into one.
            Rect.style.borderLeftColor = Rect.style.borderRightColor = Rect.style.borderTopColor = Rect.style.borderBottomColor = overlayRect.style.borderBottomColor;
            Rect.style.borderLeftWidth = Rect.style.borderRightWidth = Rect.style.borderTopWidth = Rect.style.borderBottomWidth = overlayRect.style.borderTopWidth;
            Rect.style.display = overlayRect.style.display;


            TextScrollView.style.top = overlayTextScrollView.style.top;
            TextScrollView.style.left = overlayTextScrollView.style.left;
            TextScrollView.style.width = overlayTextScrollView.style.width;
            TextScrollView.style.height = overlayTextScrollView.style.height;
            TextScrollView.style.rotate = overlayTextScrollView.style.rotate;
            TextScrollView.style.backgroundColor = overlayTextScrollView.style.backgroundColor;
            TextScrollView.style.display = overlayTextScrollView.style.display;


            Label.text = overlayLabel.text;
            Label.style.left = overlayLabel.style.left;
            Label.style.unityFontDefinition = overlayLabel.style.unityFontDefinition;
            Label.style.fontSize = overlayLabel.style.fontSize;
            Label.style.unityFontStyleAndWeight = overlayLabel.style.unityFontStyleAndWeight;
            Label.style.unityTextAlign = overlayLabel.style.unityTextAlign;
            Label.style.letterSpacing = overlayLabel.style.letterSpacing;
            Label.style.wordSpacing = overlayLabel.style.wordSpacing;
            Label.style.color = overlayLabel.style.color;
            Label.style.unityTextOutlineWidth = overlayLabel.style.unityTextOutlineWidth;
            Label.style.unityTextOutlineColor = overlayLabel.style.unityTextOutlineColor;
            Label.style.textShadow = overlayLabel.style.textShadow;
            Label.style.display = overlayLabel.style.display;

            // Copying the container's display lets hiding the whole source overlay hide this copy
            // as well.
            Parent.style.display = Overlay.Parent.style.display;
        }
    }
}
