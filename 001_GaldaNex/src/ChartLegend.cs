/*
 * Shows a chart legend, made of a title and one row per series with a colored square and a label,
 * on a canvas placed either in world space or as a screen overlay. Awake resolves the fixed child
 * hierarchy, and Reset puts the canvas in world space. After that, FixedUpdate re-applies spacing,
 * sizes and position on every physics step, so edits to the public fields take effect live. Rows
 * are built from the LegendGroup prefab under LegendCanvas and later found by header. Toggling
 * WorldPos detaches the object for overlay mode and reattaches it to its remembered parent when
 * switched back.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChartLegend : MonoBehaviour {
    /// <summary>
    /// One legend row, built from the "LegendGroup" resource prefab, which must have children named
    /// "Image" and "Text".
    /// </summary>
    private class LegendGroup {
        public GameObject go;
        public TextMeshProUGUI Text;
        public Image Image;
        private readonly RectTransform ImageRt;
        private readonly RectTransform TextRt;
        private readonly HorizontalLayoutGroup Horizontal;

        public string Header = "";
        public string Category = "";

        public LegendGroup(string header, string category, string text, Transform parent) {
            Header = header;
            Category = category;
            go = Instantiate(Resources.Load("LegendGroup") as GameObject);
            go.name = category;
            Horizontal = go.transform.GetComponent<HorizontalLayoutGroup>();
            Transform img = go.transform.Find("Image");
            Image = img.GetComponent<Image>();
            ImageRt = img.GetComponent<RectTransform>();
            Transform txt = go.transform.Find("Text");
            Text = txt.GetComponent<TextMeshProUGUI>();
            Text.text = text;
            TextRt = txt.GetComponent<RectTransform>();
            // Passing false for worldPositionStays keeps the prefab's local layout values under
            // the layout group.
            go.transform.SetParent(parent, false);
        }

        /// <summary>
        /// The swatch is a square whose side equals the row font size; the text height follows the
        /// title font size.
        /// </summary>
        public void Update(float height, float fontSize, float spacing) {
            ImageRt.sizeDelta = Vector2.one * fontSize;
            TextRt.sizeDelta = new Vector2(TextRt.sizeDelta.x, height);
            Text.fontSize = fontSize;
            Horizontal.spacing = spacing;
        }

        public void TextColor(Color color, Color underlayColor) {
            Text.color = color;
            Text.fontMaterial.SetColor("_UnderlayColor", underlayColor);
        }
    }

    public bool ShowPercentage;
    public string AbscissaFormat = "dd/MM/yyyy";
    public bool ShowValue = true;
    public Vector3 ScreenPosition = new Vector3(960, 1000, 0);
    public Vector3 WorldPosition = Vector3.zero;
    public Vector3 OffsetPosition = Vector3.zero;
    public bool WorldPos = true;
    public bool LookAtCamera;
    [Range(1, 2)] public float FontDecrease = 1.2f;
    public float MainHorizontalSpacing = 18f;
    public float LegendHorizontalSpacing = 5f;
    public float LegendVerticalSpacing = 5f;
    [Range(0, 20)] public float CanvasScale = 1f;
    public TextMeshProUGUI Title;
    private Canvas MainCanvas;
    private RectTransform TitleRect;
    private RectTransform MainCanvasRect;
    private RectTransform LegendRect;
    private Transform LegendCanvas;
    private VerticalLayoutGroup VerticalGroup;
    private HorizontalLayoutGroup HorizontalMainRect;
    /// <summary>
    /// lastCanvasScale and lastMode hold the values last applied, so UpdatePosition reacts only
    /// when CanvasScale or WorldPos change.
    /// </summary>
    private float lastCanvasScale = 1f;
    private bool lastMode = true;
    /// <summary>
    /// The parent and local position are saved on leaving world mode and restored on return.
    /// </summary>
    private Vector3 RealTimePosition;
    private Transform RealTimeParent;

    private readonly List<LegendGroup> legend = new List<LegendGroup>();

    /// <summary>
    /// Requires the hierarchy Canvas/Rect/TitleCanvas/Title and Canvas/Rect/LegendCanvas; a missing
    /// child causes a null reference here.
    /// </summary>
    private void Awake() {
        Transform c = transform.Find("Canvas");
        MainCanvasRect = c.GetComponent<RectTransform>();
        MainCanvas = c.GetComponent<Canvas>();
        Transform r = c.Find("Rect");
        LegendRect = r.GetComponent<RectTransform>();
        HorizontalMainRect = r.GetComponent<HorizontalLayoutGroup>();
        Transform l = LegendRect.transform.Find("TitleCanvas").Find("Title");
        Title = l.GetComponent<TextMeshProUGUI>();
        TitleRect = l.GetComponent<RectTransform>();
        LegendCanvas = LegendRect.transform.Find("LegendCanvas");
        VerticalGroup = LegendCanvas.GetComponent<VerticalLayoutGroup>();
        Reset();
    }

    private void Reset() {
        // lastMode is set together with WorldPos so that the next UpdatePosition does not run
        // SwitchMode on a canvas that is already in world space. The 0.01 local scale is the base
        // factor that Scale later multiplies.
        WorldPos = lastMode = true;
        MainCanvas.renderMode = RenderMode.WorldSpace;
        MainCanvas.worldCamera = Camera.main;
        MainCanvasRect.position = Vector3.zero;
        MainCanvasRect.localScale = Vector3.one * 0.01f;
        ScreenPosition = new Vector3(960, 1000, 0);
        WorldPosition = Vector3.zero;
        OffsetPosition = Vector3.zero;
        MainHorizontalSpacing = 18f;
        LegendHorizontalSpacing = 5f;
        LegendVerticalSpacing = 5f;
        FontDecrease = 1.2f;
    }

    /// <summary>
    /// Leaving underlayColor at default (alpha 0) makes GetUnderlayColor derive one from color.
    /// </summary>
    public void AddLegend(string header, string category, string text, Color color, Color underlayColor = default) {
        LegendGroup l = new LegendGroup(header, category, text, LegendCanvas);
        SetCategoryColor(l, color, underlayColor);
        legend.Add(l);
    }

    public void RemoveLegend(string header) {
        // When headers repeat, only the first matching row is affected; unknown headers are
        // ignored.
        LegendGroup l = legend.Find(x => x.Header == header);
        if (l == null) {
            return;
        }

        legend.Remove(l);
        // DestroyImmediate removes the row object at once instead of at the end of the frame.
        DestroyImmediate(l.go);
    }

    public void CategoryText(string header, string text) {
        LegendGroup l = legend.Find(x => x.Header == header);
        if (l == null) {
            return;
        }

        l.Text.text = text;
    }

    private void SetCategoryColor(LegendGroup l, Color color, Color underlayColor) {
        underlayColor = GetUnderlayColor(color, underlayColor);
        l.TextColor(color, underlayColor);
        l.Image.color = color;
    }

    public void CategoryColor(string header, Color color, Color underlayColor = default) {
        LegendGroup l = legend.Find(x => x.Header == header);
        if (l == null) {
            return;
        }

        SetCategoryColor(l, color, underlayColor);
    }

    /// <summary>
    /// Alpha 0, including default(Color), means the color is derived: each channel becomes 0 above
    /// 0.5 and 1 otherwise, at half alpha. For example, (0.8, 0.2, 0.6) gives (0, 1, 0, 0.5).
    /// </summary>
    private Color GetUnderlayColor(Color color, Color underlayColor = default) {
        if (underlayColor.a == 0) {
            underlayColor.r = color.r > 0.5f ? 0 : 1;
            underlayColor.g = color.g > 0.5f ? 0 : 1;
            underlayColor.b = color.b > 0.5f ? 0 : 1;
            underlayColor.a = 0.5f;
        }

        return underlayColor;
    }

    /// <summary>
    /// Matches on Category rather than Header and changes only the stored field; the object name
    /// and the label text keep their old values.
    /// </summary>
    public void RenameCategory(string prevName, string newName) {
        LegendGroup l = legend.Find(x => x.Category == prevName);
        if (l == null) {
            return;
        }

        l.Category = newName;
    }

    /// <summary>
    /// scale multiplies the 0.01 base, and below 0.01 the row container is hidden while the title
    /// stays visible. Storing scale in both CanvasScale and lastCanvasScale stops UpdatePosition
    /// from applying it again.
    /// </summary>
    public void Scale(float scale) {
        MainCanvas.transform.localScale = 0.01f * scale * Vector3.one;
        if (scale < 0.01f) {
            LegendCanvas.gameObject.SetActive(false);
        }
        else {
            LegendCanvas.gameObject.SetActive(true);
        }

        lastCanvasScale = CanvasScale = scale;
    }

    private void UpdateFont() {
        HorizontalMainRect.spacing = MainHorizontalSpacing;
        VerticalGroup.spacing = LegendVerticalSpacing;
        // The title box height spans all rows: fontSize × count + spacing × (count − 1). For
        // example, font 36, 3 rows and spacing 5 give 108 + 10 = 118; with no rows the height is
        // one font size.
        TitleRect.sizeDelta = legend.Count > 0
            ? new Vector2(TitleRect.sizeDelta.x, Title.fontSize * legend.Count + LegendVerticalSpacing * (legend.Count - 1))
            : new Vector2(TitleRect.sizeDelta.x, Title.fontSize);
        foreach (LegendGroup l in legend) {
            // Rows use the title height and a font size divided by FontDecrease, for example 36 /
            // 1.2 = 30.
            l.Update(Title.fontSize, Title.fontSize / FontDecrease, LegendHorizontalSpacing);
        }
    }

    private void SwitchMode() {
        // lastMode false means overlay mode is active, so this branch reattaches to the saved
        // parent and restores the world-space canvas at the 0.01 base scale.
        if (!lastMode) {
            transform.SetParent(RealTimeParent);
            transform.localScale = Vector3.one;
            transform.localPosition = RealTimePosition;
            MainCanvas.renderMode = RenderMode.WorldSpace;
            MainCanvas.worldCamera = Camera.main;
            MainCanvasRect.localScale = Vector3.one * 0.01f;
            LegendRect.anchoredPosition3D = Vector3.zero;
            MainCanvasRect.anchoredPosition3D = Vector3.zero;
        }
        else {
            // Parent and local position are saved before detaching, then the canvas becomes a
            // screen overlay at unit scale with the legend at ScreenPosition.
            RealTimePosition = transform.localPosition;
            RealTimeParent = transform.parent;
            transform.SetParent(null);
            transform.position = Vector3.zero;
            MainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            LegendRect.anchoredPosition3D = ScreenPosition;
            MainCanvasRect.localScale = Vector3.one;
            MainCanvasRect.rotation = Quaternion.identity;
        }

        lastMode = WorldPos;
    }

    private void UpdatePosition() {
        // SwitchMode runs first so that the position written below lands in the right space.
        if (WorldPos != lastMode) {
            SwitchMode();
        }

        if (WorldPos) {
            // Written on every step, so while in world mode any other change to this object's
            // local position is overwritten.
            transform.localPosition = WorldPosition + OffsetPosition;
            if (LookAtCamera) {
                // Turns the legend to face along the camera's forward direction with the camera's
                // up, so it stays parallel to the view plane instead of pointing at the camera
                // position.
                LegendRect.transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
                    Camera.main.transform.rotation * Vector3.up);
            }
            else {
                LegendRect.transform.rotation = Quaternion.Euler(Vector3.zero);
            }
        }
        else {
            LegendRect.position = ScreenPosition;
            // CanvasScale changes are applied only in overlay mode; made in world mode, they take
            // effect at the next switch to overlay.
            if (CanvasScale != lastCanvasScale) {
                Scale(CanvasScale);
            }
        }
    }

    /// <summary>
    /// Runs on the physics step, so layout and placement follow edits at the fixed timestep rather
    /// than every rendered frame.
    /// </summary>
    public void FixedUpdate() {
        UpdateFont();
        UpdatePosition();
    }
}
