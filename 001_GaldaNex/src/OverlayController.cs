/*
 * Runs the overlay labels on one UI document. A singleton holds the font assets and answers the
 * font editor's actions for the overlay last opened with ShowFontEditor. Play runs an overlay
 * event as a coroutine. It first stops other overlays playing on the same track, then on each
 * fixed step sets the fade by phase, moves dynamic backgrounds along their spline and slides
 * scrolling labels from the right edge until they are fully off the left. Position and
 * LabelLeft/LabelTop place labels without playback. The sorting methods change ZIndex values, then
 * remove and re-add each track's parent under Root in ascending order, so later tracks draw on
 * top, and renumber them 0..n-1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class OverlayController : MonoBehaviour
{
    [SerializeField]
    protected UIDocument document;

    /// <summary>
    /// The overlay that the font editor callbacks in Start act on; ShowFontEditor must assign it
    /// before the editor raises any event.
    /// </summary>
    private GaldaNex.Overlay CurrentOverlay;
    FontOverlayController FontController;

    public VisualElement Root => document.rootVisualElement;
    public PanelSettings OverlayPanel => document.panelSettings;
    public UnityEngine.TextCore.Text.FontAsset[] Fonts { get; private set; }
    public Vector2 Resolution => document.panelSettings.referenceResolution;
    public static OverlayController Instance { get; private set; }

    protected void Awake()
    {
        // A second instance destroys only this component; Fonts is still loaded on it, because the
        // load below runs in both branches.
        if ((Instance != null) && (Instance != this))
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }

        Fonts = Resources.LoadAll<UnityEngine.TextCore.Text.FontAsset>("Fonts & Materials");
    }

    void Start()
    {
        // A sorting order of -1 places this panel's drawing behind panels with a higher sorting
        // order.
        OverlayPanel.sortingOrder = -1;
        FontController = UIManager.GetWindowController<FontOverlayController>();

        FontController.OnFontAsset += (font) => CurrentOverlay.Track.Label.style.unityFontDefinition = new StyleFontDefinition(font);
        // Restores the snapshot, re-applies its style to the label, then re-initializes the editor
        // so its controls show the restored values.
        FontController.OnResetButton += () =>
        {
            CurrentOverlay.CopyFrom(FontController.OriginalOverlayText);
            CurrentOverlay.SetOverlayStyle();
            FontController.Initialize(CurrentOverlay);
        };
        FontController.OnApplyButton += () => CurrentOverlay.CopyFromLabelStyle(); // copies from LabelStyle into OverlayText obj
    }

    public void RenameUI(GaldaNex.Timeline timeline)
    {
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Overlay)
            {
                track.TrackOverlay.RenameUI(timeline.id, track.Item);
            }
        }
    }

    public void StopAndHide(GaldaNex.Timeline timeline)
    {
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Overlay)
            {
                foreach (GaldaNex.Event e in track.Events)
                {
                    StopAndHide(e.Overlay);
                }
            }
        }
    }

    /// <summary>
    /// Stop only raises a flag; a running Play coroutine sees it at its next loop check and ends.
    /// </summary>
    public void StopAndHide(GaldaNex.Overlay overlay)
    {
        Stop(overlay);
        overlay.Hide();
    }

    public void ShowFontEditor(GaldaNex.Overlay overlay)
    {
        // Assigned before the window is shown, so the editor callbacks act on this overlay.
        CurrentOverlay = overlay;
        UIManager.ShowAndInitializeBySideWindow<FontOverlayController, GaldaNex.Overlay>(UIManager.GetWindowController<TimelineDialogController>(), overlay, true);
    }

    public UnityEngine.TextCore.Text.FontAsset GetFontByName(string fontAssetName)
    {
        // First throws InvalidOperationException when no font has this name.
        return Fonts.First(x => x.name == fontAssetName);
    }

    public void Text(GaldaNex.Overlay overlay)
    {
        overlay.UpdateText();
        LabelAndPosition(overlay);
    }

    public void Text(GaldaNex.Overlay overlay, string text)
    {
        overlay.UpdateText(text.Trim());
        LabelAndPosition(overlay);
    }

    /// <summary>
    /// Text and position are refreshed first, then the overlay's stored style is applied to the
    /// label.
    /// </summary>
    private void UpdateTextStyle(GaldaNex.Overlay overlay)
    {
        Text(overlay);
        overlay.SetOverlayStyle();
    }

    private void LabelAndPosition(GaldaNex.Overlay overlay)
    {
        overlay.Track.Label.text = overlay.FormattedText;
        ShowAndPosition(overlay);
    }

    public IEnumerator Play(GaldaNex.Event e, float normalizedTime)
    {
        GaldaNex.Overlay overlay = e.Overlay;
        float duration = e.Duration;

        // Starts at full opacity of the stored colours before any other playing overlay is
        // stopped.
        Fade(overlay, 1);

        // Sometimes the time controls run out of order or the Unity calls them twice
        // Overlap between two Overlay events leave black background and nothing else
        // Stopping them helps to fix display errors
        foreach (GaldaNex.Event evt in e.Track.Events)
        {
            // Waits until that coroutine clears Playing, which it does at its end.
            if (evt.Overlay.Playing)
            {
                Stop(evt.Overlay);
                yield return new WaitWhile(() => evt.Overlay.Playing);
            }
        }

        UpdateTextStyle(overlay);
        // Hides the end marker and the path display during playback.
        overlay.Track.EndRect.style.display = overlay.Track.DynamicPath.style.display = DisplayStyle.None;

        overlay.Playing = true;
        overlay.Stopped = false;

        // Worked example: TextScrollViewWidth 800, BorderHeight 10 and text width 190 give a start
        // of 800, an end of -200 and a difference of 1000.
        float labelLeftPos = Right(overlay); // Start position
        float afterLeft = AfterLeft(overlay);
        float difference = labelLeftPos - afterLeft;

        // With fixedDeltaTime 0.02 there are 50 steps per second; a duration of 10 gives 500
        // steps, so speed is 1000/500 = 2 units per step.
        float s = 1f / Time.fixedDeltaTime;
        float speed = difference / (duration * s);

        float normalizedTimeCopy = normalizedTime;
        // Resuming at normalizedTime 0.25 starts the label at 800 - 250 = 550.
        labelLeftPos -= normalizedTimeCopy * difference; // move the label desired samples forward 

        while (!overlay.Stopped && normalizedTimeCopy < 1f)
        {
            Play(overlay, normalizedTimeCopy, duration, labelLeftPos);

            yield return new WaitForFixedUpdate();

            // Each step adds 0.02/10 = 0.002, in step with the 2-unit move above.
            normalizedTimeCopy += Time.fixedDeltaTime / duration;

            labelLeftPos -= speed;
            // A looping overlay restarts from the right edge at time 0, so its loop ends only
            // through Stop.
            if (overlay.Loop && normalizedTimeCopy >= 1)
            {
                labelLeftPos = Right(overlay); // Start position
                normalizedTimeCopy = 0f;
            }
        }

        // The final frame at t = 1 is drawn only on a natural end; a stopped overlay keeps its
        // last frame.
        if (!overlay.Stopped)
        {
            Play(overlay, 1, duration, labelLeftPos);
            overlay.Stopped = true;
        }

        if (overlay.HideOnEnd)
        {
            overlay.Hide();
        }

        // Clearing Playing releases any other Play coroutine waiting on this overlay.
        overlay.Playing = false;
    }

    private void Play(GaldaNex.Overlay overlay, float normalizedTime, float duration, float labelLeftPos)
    {
        FadeSlot(overlay, normalizedTime, duration);

        if (overlay.Scroll)
        {
            overlay.Track.Label.style.left = labelLeftPos;
        }
    }

    /// <summary>
    /// Determines the Fade and Dynamic slot to operate in Overlay: wait, fade in, play, fade out and side translation.
    /// </summary>
    private float FadeSlot(GaldaNex.Overlay overlay, float normalizedTime, float duration)
    {
        // Example: duration 10, fade-in 2 and fade-out 3 give fadeInSlot 0.2, fadeOutSlot 0.7 and
        // playSlot 0.3 (the fade-out share). At t 0.1 alpha is 0.5, at t 0.5 it is 1, and at t
        // 0.85 it is 1 - 0.15/0.3 = 0.5. With fade-out 0, fadeOutSlot is 1 and every t up to 1
        // plays at full opacity.
        float fadeInSlot = overlay.FadeInTime / duration;
        float fadeOutSlot = (duration - overlay.FadeOutTime) / duration;
        float playSlot = 1f - fadeOutSlot;

        if ((overlay.FadeInTime > 0) && (normalizedTime <= fadeInSlot)) // fade in slot
        {
            Fade(overlay, normalizedTime / fadeInSlot);
        }
        else if (normalizedTime <= fadeOutSlot) // play slot
        {
            Fade(overlay, 1f);
        }
        else if (overlay.FadeOutTime > 0) // fade out slot
        {
            Fade(overlay, 1f - (normalizedTime - fadeOutSlot) / playSlot);
        }

        // Normalized into dynamic slot
        normalizedTime = (normalizedTime - fadeInSlot) / (fadeOutSlot - fadeInSlot);
        if (overlay.Background.IsDynamic)
        {
            overlay.SplinePosition(normalizedTime);
            Position(overlay);
        }

        return normalizedTime;
    }

    public void Stop(GaldaNex.Overlay overlay)
    {
        overlay.Stopped = true;
    }

    /// <summary>
    /// Places the label for a given time without a coroutine, using the same path as Play: with the
    /// example numbers, t 0.5 gives 800 - 1000 × 0.5 = 300.
    /// </summary>
    public void Position(GaldaNex.Overlay overlay, float normalizedTime, float duration)
    {
        UpdateTextStyle(overlay);

        FadeSlot(overlay, normalizedTime, duration);

        if (overlay.Scroll)
        {
            float difference = Right(overlay) - AfterLeft(overlay);
            float labelLeftPos = Right(overlay) - difference * normalizedTime; // move the label desired samples forward 

            overlay.Track.Label.style.left = labelLeftPos;
        }
        else
        {
            LabelLeft(overlay);
        }
    }

    public void ShowAndPosition(GaldaNex.Overlay overlay)
    {
        overlay.Show();
        Position(overlay);
    }

    public void Position(GaldaNex.Overlay overlay)
    {
        LabelLeft(overlay);
        LabelTop(overlay);
    }

    public void LabelLeft(GaldaNex.Overlay overlay)
    {
        // Play and the timed Position set left for scrolling labels, so they are left alone here.
        if (overlay.Scroll)
        {
            return;
        }

        // Centres horizontally: a view width of 800 and a text width of 200 give 300, or 320 with
        // a TextOffset.x of 20 when not centred on the background.
        float centerX = (overlay.TextScrollViewWidth - TextWidth(overlay)) / 2;
        if (overlay.CenterOnBackground)
        {
            overlay.Track.Label.style.left = centerX;
        }
        else
        {
            overlay.Track.Label.style.left = centerX + overlay.TextOffset.x;
        }
    }

    public void LabelTop(GaldaNex.Overlay overlay)
    {
        if (overlay.CenterOnBackground)
        {
            overlay.Track.Label.style.top = 0;
        }
        else
        {
            overlay.Track.Label.style.top = overlay.TextOffset.y;
        }
    }

    private Vector2 TextSize(GaldaNex.Overlay overlay)
    {
        // Undefined measure modes give the text's unconstrained natural size.
        return overlay.Track.Label.MeasureTextSize(overlay.Track.Label.text, 0, VisualElement.MeasureMode.Undefined, 0, VisualElement.MeasureMode.Undefined);
    }

    private float TextWidth(GaldaNex.Overlay overlay)
    {
        // Outline width and shadow offset are added so the off-screen end point clears the whole
        // drawn text.
        return TextSize(overlay).x + overlay.OutlineWidth + Mathf.Abs(overlay.TextShadowOffset.x);
    }

    private float TextHeight(GaldaNex.Overlay overlay)
    {
        return TextSize(overlay).y;
    }

    private float Right(GaldaNex.Overlay overlay)
    {
        return overlay.TextScrollViewWidth;
    }

    private float Left(GaldaNex.Overlay overlay)
    {
        // Label.style.left adds the OverlayBox padding
        // Start position
        return -overlay.Background.BorderHeight;
    }

    private float AfterLeft(GaldaNex.Overlay overlay)
    {
        // The left position at which the label's right edge reaches Left, i.e. fully out of view.
        return Left(overlay) - TextWidth(overlay);
    }

    private void Fade(GaldaNex.Overlay overlay, float t)
    {
        // t scales the stored alpha; any other FadeElements value fades nothing.
        switch (overlay.FadeElements)
        {
            case GaldaNex.OverlayFadingElements.All:
                FadeText(overlay, t);
                FadeBackground(overlay, t);
                break;
            case GaldaNex.OverlayFadingElements.TextOnly:
                FadeText(overlay, t);
                break;
            case GaldaNex.OverlayFadingElements.BackgroundOnly:
                FadeBackground(overlay, t);
                break;
        }
    }

    private void FadeText(GaldaNex.Overlay overlay, float t)
    {
        // The stored overlay colours are used, not the label's current ones, so repeated fades do
        // not compound: a stored alpha of 0.8 at t 0.5 gives 0.4.
        float a = overlay.Color.a;
        overlay.Track.Label.style.color = new Color(overlay.Color.r, overlay.Color.g, overlay.Color.b, t * a);
        a = overlay.OutlineColor.a;
        overlay.Track.Label.style.unityTextOutlineColor = new Color(overlay.OutlineColor.r, overlay.OutlineColor.g, overlay.OutlineColor.b, t * a);
        a = overlay.TextShadowColor.a;

        TextShadow textShadow = new TextShadow();
        textShadow.blurRadius = overlay.TextShadowBlurRadius;
        textShadow.color = new Color(overlay.TextShadowColor.r, overlay.TextShadowColor.g, overlay.TextShadowColor.b, t * a);
        textShadow.offset = overlay.TextShadowOffset;

        overlay.Track.Label.style.textShadow = new StyleTextShadow(textShadow);
    }

    private void FadeBackground(GaldaNex.Overlay overlay, float t)
    {
        float a = overlay.Background.Color.a;
        overlay.Track.Rect.style.backgroundColor = new Color(overlay.Background.Color.r, overlay.Background.Color.g, overlay.Background.Color.b, t * a);
        a = overlay.Background.BorderColor.a;
        overlay.Track.Rect.style.borderTopColor = overlay.Track.Rect.style.borderRightColor = overlay.Track.Rect.style.borderBottomColor = overlay.Track.Rect.style.borderLeftColor = new Color(overlay.Background.BorderColor.r, overlay.Background.BorderColor.g, overlay.Background.BorderColor.b, t * a);

        if (overlay.Background.ImageBackground && overlay.Background.Image)
        {
            // Pixels are read from OriginalImage each time and written to Image with scaled alpha,
            // so the alpha again comes from the original; Apply uploads the new pixels.
            Color32[] colors = overlay.Background.OriginalImage.GetPixels32();
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].a = (byte)(t * colors[i].a);
            }

            overlay.Background.Image.SetPixels32(colors);
            overlay.Background.Image.Apply();
        }
    }

    private List<GaldaNex.OverlayTrack> GetOverlayTracks(GaldaNex.Timeline timeline)
    {
        List<GaldaNex.OverlayTrack> list = new List<GaldaNex.OverlayTrack>();
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Overlay)
            {
                list.Add(track.TrackOverlay);
            }
        }
        return list;
    }

    public void Sort(GaldaNex.Timeline timeline)
    {
        Sort(GetOverlayTracks(timeline));
    }

    private void Sort(List<GaldaNex.OverlayTrack> list)
    {
        // OrderBy is stable, so tracks with equal ZIndex keep their timeline order.
        List<GaldaNex.OverlayTrack> orderedList = list.OrderBy(o => o.ZIndex).ToList();
        Reorder(orderedList);
    }

    private void Reorder(List<GaldaNex.OverlayTrack> orderedList)
    {
        int i = 0;
        foreach (GaldaNex.OverlayTrack track in orderedList)
        {
            // Removing and re-adding moves each parent to the end of Root's children, so after the
            // loop the child order matches the list.
            Root.Remove(track.Parent);
            Root.Add(track.Parent);

            track.ZIndex = i;
            ++i;
        }
    }

    public void ResetSort(GaldaNex.Timeline timeline)
    {
        List<GaldaNex.OverlayTrack> orderedList = GetOverlayTracks(timeline).OrderBy(o => o.OriginalZIndex).ToList();
        Reorder(orderedList);
    }

    public void BringToFront(GaldaNex.Timeline timeline, GaldaNex.OverlayTrack track)
    {
        // int.MaxValue puts the track last before renumbering, where it becomes n-1.
        track.ZIndex = int.MaxValue;
        Sort(GetOverlayTracks(timeline));
    }

    public void SendToBack(GaldaNex.Timeline timeline, GaldaNex.OverlayTrack track)
    {
        track.ZIndex = int.MinValue;
        Sort(GetOverlayTracks(timeline));
    }

    public void PlaceBehind(GaldaNex.Timeline timeline, GaldaNex.OverlayTrack track, GaldaNex.OverlayTrack sibling)
    {
        List<GaldaNex.OverlayTrack> list = GetOverlayTracks(timeline);

        // Example: A 0, B 1, C 2, with C placed behind B. C becomes 0 and A (0 <= 0) becomes -1.
        // The sort gives A, C, B, renumbered 0, 1, 2.
        track.ZIndex = sibling.ZIndex - 1;
        foreach (GaldaNex.OverlayTrack t in list)
        {
            if (t != track && t.ZIndex <= track.ZIndex)
            {
                t.ZIndex--;
            }
        }

        Sort(list);
    }

    public void PlaceInFront(GaldaNex.Timeline timeline, GaldaNex.OverlayTrack track, GaldaNex.OverlayTrack sibling)
    {
        List<GaldaNex.OverlayTrack> list = GetOverlayTracks(timeline);

        // Example: A 0, B 1, C 2, with A placed in front of B. A becomes 2 and C (2 >= 2) becomes
        // 3. The sort gives B, A, C, renumbered 0, 1, 2.
        track.ZIndex = sibling.ZIndex + 1;
        foreach (GaldaNex.OverlayTrack t in list)
        {
            if (t != track && t.ZIndex >= track.ZIndex)
            {
                t.ZIndex++;
            }
        }

        Sort(list);
    }
}
