/*
 * A window that is mostly wiring. Start queries the UI Toolkit elements and hooks buttons and
 * dropdowns to C# events, so Start must run before Initialize and the other fill methods, which
 * use those fields. Other code handles the events and reads the public controls. Initialize lists
 * the scene ids, and SetCurrentScene stores the scene that the timeline tab reads. SetViewList
 * builds the view buttons, and ResetRenderTextures then pairs their images by index with
 * PlayerAction.Instance.CameraList. IsTransitionActive locks the view controls while a move to the
 * next view runs, and the Tabs region rebuilds each tab's content from the current scene or chart
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Player control window: the scene, the views with their previews and the transition to the
/// next one, and the tabs of the carousel, the books, the timelines and splines (with the play
/// toolbar), the charts and graphs with their in and out effects, and the scores. PlayerAction
/// does the work of the events.
/// </summary>
public class PlayerController : UIBaseController<List<GaldaNex.Scene>>
{
    /// <summary>
    /// Size of the preview images of the views.
    /// </summary>
    static readonly Vector2Int PreviewSize = new Vector2Int(320, 180);

    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;

    public override string Name => "Player";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public PlayToolbarController ToolbarController { get; private set; }
    public ButtonWithStatusController CameraViewButtonStatusController { get; private set; }
    public ButtonWithStatusController CurrentCameraViewButtonStatusController { get; private set; }

    public Slider TransitionDurationSlider { get; private set; }
    public TextField ShowTitleField { get; private set; }
    public DropdownField SelectTimelineDrop { get; private set; }
    public DropdownField SelectSplineDrop { get; private set; }
    public DropdownField EffectInDrop { get; private set; }
    public DropdownField EffectOutDrop { get; private set; }
    public Slider EffectInDurationSlider { get; private set; }
    public Slider EffectOutDurationSlider { get; private set; }

    /// <summary>
    /// The camera of the preview of the current view.
    /// </summary>
    public Camera CurrentViewCamera { get; private set; }

    /// <summary>
    /// Index, in the views of the scene, of the view that Go moves to.
    /// </summary>
    public int NextViewIndex { get; private set; }

    /// <summary>
    /// The setter is public so another caller can clear it, and clearing it is the only way the
    /// wait loop in UpdateRenderTextures ends.
    /// </summary>
    public bool UpdateRenderTextures_Running { get; set; }
    /// <summary>
    /// True only for the single frame that ResetRenderTextures waits before it returns.
    /// </summary>
    public bool ResetRenderTextures_Running { get; private set; }

    /// <summary>
    /// While the camera moves to the next view, only its stop works.
    /// </summary>
    public bool IsTransitionActive
    {
        get => isTransitionActive;
        // Go, the view buttons and the scene dropdown are disabled exactly while Stop is enabled.
        // The setter touches elements queried in Start, so setting it before Start throws.
        set
        {
            isTransitionActive = value;
            goNextBtn.SetEnabled(!value);
            viewContainer.SetEnabled(!value);
            sceneDrop.SetEnabled(!value);
            stopCameraBtn.SetEnabled(value);
        }
    }
    bool isTransitionActive;

    /// <summary>
    /// Raised only from the UI callbacks in Start and SetViewList. OnSceneChanged passes the chosen
    /// scene id, OnObjectToDisplayDrop the chosen label, and OnNextView fires after NextViewIndex
    /// is already updated.
    /// </summary>
    public event Action<string> OnSceneChanged;
    public event Action OnNextView;
    public event Action OnGoNextButton;
    public event Action OnStopCameraButton;
    public event Action<string> OnObjectToDisplayDrop;
    public event Action OnShowTitleBtn;
    public event Action OnSaveTitleBtn;

    DropdownField sceneDrop;
    DropdownField objectToDisplayDrop;
    Label currentViewLabel;
    Label nextViewLabel;
    Label remainingTimeLabel;
    Image currentViewImage;
    Button goNextBtn;
    Button stopCameraBtn;
    VisualElement viewContainer;
    VisualElement carouselContainer;
    VisualElement bookContainer;
    VisualElement scoreContainer;
    TabController tabController;

    /// <summary>
    /// Set only through SetCurrentScene. The timeline tab and OnTimelineSplineSelected read it, and
    /// when it is null they list only "None".
    /// </summary>
    GaldaNex.Scene currentScene;
    /// <summary>
    /// views, viewImages and the children of viewContainer are kept parallel by index, and
    /// SetViewList rebuilds all three together.
    /// </summary>
    readonly List<GaldaNex.View> views = new List<GaldaNex.View>();
    readonly List<Image> viewImages = new List<Image>();

    private void Start()
    {
        VisualElement root = Document.rootVisualElement;

        sceneDrop = root.Q<DropdownField>("scene-drop");
        // Only a user's choice reaches OnSceneChanged, because the code sets the value with
        // SetValueWithoutNotify.
        sceneDrop.RegisterValueChangedCallback(evt => OnSceneChanged?.Invoke(evt.newValue));

        currentViewLabel = root.Q<Label>("current-view-label");
        currentViewImage = root.Q<Image>("current-view-image");
        nextViewLabel = root.Q<Label>("next-view-label");
        viewContainer = root.Q<VisualElement>("view-container");
        CameraViewButtonStatusController = new ButtonWithStatusController(root.Q<Button>("camera-view-btn"), "button-status-off", "button-status-on");
        CurrentCameraViewButtonStatusController = new ButtonWithStatusController(root.Q<Button>("current-camera-view-btn"), "button-status-off", "button-status-on");
        root.Q<Button>("camera-device-btn").RegisterCallback<ClickEvent>(evt => UIManager.ShowAndInitializeWindow<PlayerCameraDeviceController, bool>(false, false));

        TransitionDurationSlider = root.Q<Slider>("transition-duration-slider");
        remainingTimeLabel = root.Q<Label>("remaining-time-label");
        goNextBtn = root.Q<Button>("go-next-btn");
        // The controls are locked before the event is raised, so handlers already see the
        // transition as running.
        goNextBtn.RegisterCallback<ClickEvent>(evt =>
        {
            IsTransitionActive = true;
            OnGoNextButton?.Invoke();
        });
        stopCameraBtn = root.Q<Button>("stop-camera-btn");
        stopCameraBtn.RegisterCallback<ClickEvent>(evt =>
        {
            IsTransitionActive = false;
            OnStopCameraButton?.Invoke();
        });
        // The setter is not called at startup, so Stop is disabled here to match the idle state.
        stopCameraBtn.SetEnabled(false);

        carouselContainer = root.Q<VisualElement>("carousel-container");
        bookContainer = root.Q<VisualElement>("book-container");

        SelectTimelineDrop = root.Q<DropdownField>("select-timeline-drop");
        // Each dropdown passes itself as the chosen one and the other as the one to reset. The
        // lambda reads SelectSplineDrop only when it fires, so that property being assigned on the
        // next line is not a problem.
        SelectTimelineDrop.RegisterValueChangedCallback(evt => OnTimelineSplineSelected(SelectTimelineDrop, SelectSplineDrop));
        SelectSplineDrop = root.Q<DropdownField>("select-spline-drop");
        SelectSplineDrop.RegisterValueChangedCallback(evt => OnTimelineSplineSelected(SelectSplineDrop, SelectTimelineDrop));
        ToolbarController = new PlayToolbarController(root.Q<VisualElement>("play-toolbar"), hidePreviosFrameBtn: true, hideRewindBtn: true, hidePauseBtn: true, hideNextFrameBtn: true);
        // The toolbar stays disabled until a timeline or a spline is chosen.
        ToolbarController.SetEnabled(false);

        objectToDisplayDrop = root.Q<DropdownField>("object-to-display-drop");
        objectToDisplayDrop.RegisterValueChangedCallback(evt => OnObjectToDisplayDrop?.Invoke(evt.newValue));
        EffectInDrop = root.Q<DropdownField>("effect-in-drop");
        EffectOutDrop = root.Q<DropdownField>("effect-out-drop");
        var effects = new List<string>(Enum.GetNames(typeof(BelneTec.FadeEffect)));
        EffectInDrop.choices = effects;
        // The out dropdown gets its own copy of the list, so the two dropdowns do not share one
        // choices object.
        EffectOutDrop.choices = new List<string>(effects);
        EffectInDrop.SetValueWithoutNotify(BelneTec.FadeEffect.SCALE.ToString());
        EffectOutDrop.SetValueWithoutNotify(BelneTec.FadeEffect.SCALE.ToString());
        EffectInDurationSlider = root.Q<Slider>("effect-in-duration-slider");
        EffectOutDurationSlider = root.Q<Slider>("effect-out-duration-slider");
        ShowTitleField = root.Q<TextField>("show-title-field");
        root.Q<Button>("show-title-btn").RegisterCallback<ClickEvent>(evt => OnShowTitleBtn?.Invoke());
        root.Q<Button>("save-title-btn").RegisterCallback<ClickEvent>(evt => OnSaveTitleBtn?.Invoke());

        scoreContainer = root.Q<VisualElement>("score-container");

        // Tab indices follow this order, so tab 0, which ShowFirstTab opens, is the carousel.
        tabController = new TabController(
            (root.Q<Button>("carousel-tab-btn"), carouselContainer),
            (root.Q<Button>("book-tab-btn"), bookContainer),
            (root.Q<Button>("timeline-tab-btn"), root.Q<VisualElement>("timeline-container")),
            (root.Q<Button>("chart-tab-btn"), root.Q<VisualElement>("chart-container")),
            (root.Q<Button>("score-tab-btn"), scoreContainer));

        // base.Start runs only after every field above is queried.
        base.Start();
    }

    /// <summary>
    /// The scenes to choose from.
    /// </summary>
    public override void Initialize(List<GaldaNex.Scene> scenes)
    {
        // Ids keep the order of the list. The selected value is not set here; SetCurrentScene sets
        // it.
        var ids = new List<string>();
        foreach (var scene in scenes)
        {
            ids.Add(scene.id);
        }
        sceneDrop.choices = ids;
    }

    public void SetCurrentScene(GaldaNex.Scene scene)
    {
        currentScene = scene;
        // A null scene shows an empty selection, and OnSceneChanged is not raised.
        sceneDrop.SetValueWithoutNotify(scene?.id ?? "");
    }

    public void ShowFirstTab()
    {
        tabController.OpenTab(0);
    }

    #region Views

    /// <summary>
    /// The camera that previews the current view: a copy of the main camera drawing into its
    /// image, off the operator's display.
    /// </summary>
    public void CreateCurrentView()
    {
        var go = new GameObject("CurrentViewCamera");
        go.transform.SetParent(transform);
        CurrentViewCamera = go.AddComponent<Camera>();
        // CopyFrom takes the main camera's settings, and the lines after it then override the
        // display and the target texture.
        CurrentViewCamera.CopyFrom(Camera.main);
        CurrentViewCamera.targetDisplay = 3;
        CurrentViewCamera.targetTexture = new RenderTexture(PreviewSize.x, PreviewSize.y, 24);
        // A disabled camera does not render on its own each frame.
        CurrentViewCamera.enabled = false;
        currentViewImage.image = CurrentViewCamera.targetTexture;
    }

    /// <summary>
    /// One button a view, with its preview; a click chooses it as the next view.
    /// </summary>
    public void SetViewList(List<GaldaNex.View> list)
    {
        views.Clear();
        views.AddRange(list);
        viewImages.Clear();
        viewContainer.Clear();
        for (int i = 0; i < views.Count; i++)
        {
            // The for loop shares one i across iterations, so the click handler captures its own
            // copy. Without it, every button would pass views.Count.
            int index = i;
            // Names are 1-based: the view at index 0 gets "view-1-btn".
            var button = new Button { name = $"view-{i + 1}-btn", text = views[i].id };
            var image = new Image { name = $"view-{i + 1}-image" };
            button.Add(image);
            button.RegisterCallback<ClickEvent>(evt =>
            {
                SetNextView(index);
                OnNextView?.Invoke();
            });
            viewContainer.Add(button);
            viewImages.Add(image);
        }
    }

    public void SetCurrentViewLabel(int index)
    {
        // An index out of range, such as -1, clears the label.
        currentViewLabel.text = index >= 0 && index < views.Count ? $"Vista corrente: {views[index].id}" : "";
    }

    public void SetNextView(int index)
    {
        NextViewIndex = index;
        // Only the child at index gets the "next-view" class. An index of -1 removes it from every
        // child, while NextViewIndex still stores -1.
        for (int i = 0; i < viewContainer.childCount; i++)
        {
            if (i == index)
            {
                viewContainer[i].AddToClassList("next-view");
            }
            else
            {
                viewContainer[i].RemoveFromClassList("next-view");
            }
        }
        nextViewLabel.text = index >= 0 && index < views.Count ? $"Prossima vista: {views[index].id}" : "";
    }

    /// <summary>
    /// The preview of the current view follows the main camera.
    /// </summary>
    public void UpdateCurrentView()
    {
        if (CurrentViewCamera == null)
        {
            return;
        }
        // The preview texture is saved and put back around CopyFrom, so the preview keeps drawing
        // into the image's texture and not into the main camera's target.
        var texture = CurrentViewCamera.targetTexture;
        CurrentViewCamera.CopyFrom(Camera.main);
        CurrentViewCamera.targetDisplay = 3;
        CurrentViewCamera.targetTexture = texture;
    }

    public void SetRemainingTransitionTime(float time)
    {
        // Two decimals in the current culture, so 3.456 becomes "3.46 s".
        remainingTimeLabel.text = $"{time:F2} s";
    }

    /// <summary>
    /// Gives each view camera its preview texture and lets it draw one frame into it.
    /// </summary>
    public IEnumerator ResetRenderTextures()
    {
        ResetRenderTextures_Running = true;
        var cameras = PlayerAction.Instance.CameraList;
        // Pairs stop at the shorter list: with 5 cameras and 3 view images, only the first 3
        // cameras get previews.
        for (int i = 0; i < cameras.Count && i < viewImages.Count; i++)
        {
            // A texture that already exists is kept, so calling this again does not replace a
            // camera's texture.
            if (cameras[i].targetTexture == null)
            {
                cameras[i].targetTexture = new RenderTexture(PreviewSize.x, PreviewSize.y, 24);
            }
            viewImages[i].image = cameras[i].targetTexture;
        }
        // The flag stays set for one frame, which gives the cameras a frame to draw into the new
        // textures.
        yield return null;
        ResetRenderTextures_Running = false;
    }

    /// <summary>
    /// The previews are drawn live until UpdateRenderTextures_Running is cleared.
    /// </summary>
    public IEnumerator UpdateRenderTextures()
    {
        UpdateRenderTextures_Running = true;
        yield return StartCoroutine(ResetRenderTextures());
        // The loop updates nothing itself. It only keeps the coroutine alive until the flag is
        // cleared.
        while (UpdateRenderTextures_Running)
        {
            yield return null;
        }
    }

    #endregion

    #region Tabs

    /// <summary>
    /// The items of the current carousel; a click scrolls the carousel to the item.
    /// </summary>
    public void InitializeCarouselTab()
    {
        // Clearing first makes a repeated call replace the tab's content instead of appending to
        // it.
        carouselContainer.Clear();
        GaldaNex.Carousel carousel = IVE_Main.manager.GetCurrentCarousel();
        if (carousel == null)
        {
            carouselContainer.Add(new Label("Nessun carousel nella vista corrente"));
            return;
        }
        carouselContainer.Add(new Label($"Carousel: {carousel.id}"));
        foreach (GaldaNex.Item item in carousel.itemList)
        {
            // The local id is captured by the click handler, which scrolls the carousel to that
            // item.
            string id = item.id;
            var button = new Button { name = $"carousel-item-{id}-btn", text = id };
            button.RegisterCallback<ClickEvent>(evt => carousel.WheelCarousel.Scroll.SetObject(id));
            carouselContainer.Add(button);
        }
    }

    /// <summary>
    /// The books of the scene, each with its previous and next page buttons.
    /// </summary>
    public void InitBooks(GaldaNex.Scene scene)
    {
        bookContainer.Clear();
        if (scene == null)
        {
            return;
        }
        foreach (GaldaNex.Item item in scene.object3dList)
        {
            if (item.type != GaldaNex.ItemType.BOOK)
            {
                continue;
            }
            // The book's GameObject is captured per row. If GetAutoFlip returns null, the click
            // does nothing.
            GameObject go = item.go;
            var row = new VisualElement { name = $"book-{item.id}" };
            row.Add(new Label(item.id));
            var previous = new Button { name = $"book-{item.id}-previous-btn", text = "<" };
            previous.RegisterCallback<ClickEvent>(evt => IVE_Main.BookUtils.GetAutoFlip(go)?.FlipLeftPage());
            row.Add(previous);
            var next = new Button { name = $"book-{item.id}-next-btn", text = ">" };
            next.RegisterCallback<ClickEvent>(evt => IVE_Main.BookUtils.GetAutoFlip(go)?.FlipRightPage());
            row.Add(next);
            bookContainer.Add(row);
        }
    }

    /// <summary>
    /// The timelines and splines of the scene; "None" plays nothing.
    /// </summary>
    public void InitializeTimelineTab()
    {
        // "None" is always the first choice. Both dropdowns are reset to it, so the toolbar is
        // disabled again.
        var timelines = new List<string> { "None" };
        var splines = new List<string> { "None" };
        if (currentScene != null)
        {
            currentScene.Timelines.ForEach(t => timelines.Add(t.id));
            currentScene.Splines.ForEach(s => splines.Add(s.id));
        }
        SelectTimelineDrop.choices = timelines;
        SelectTimelineDrop.SetValueWithoutNotify("None");
        SelectSplineDrop.choices = splines;
        SelectSplineDrop.SetValueWithoutNotify("None");
        ToolbarController.SetEnabled(false);
    }

    /// <summary>
    /// One of a timeline and a spline is chosen at a time; the play slider spans its duration.
    /// </summary>
    void OnTimelineSplineSelected(DropdownField chosen, DropdownField other)
    {
        // Resetting the other dropdown keeps only one of the two selected at a time.
        other.SetValueWithoutNotify("None");
        float duration = 0f;
        if (currentScene != null)
        {
            var timeline = currentScene.Timelines.Find(x => x.id == SelectTimelineDrop.value);
            var spline = currentScene.Splines.Find(x => x.id == SelectSplineDrop.value);
            // The timeline is looked up first, then the spline. For example, choosing a timeline
            // that lasts 12 s gives a slider from 0 to 12 that starts at 0. Choosing "None" gives
            // 0 and disables the toolbar.
            duration = timeline != null ? timeline.Duration : spline != null ? spline.duration : 0f;
        }
        ToolbarController.SetEnabled(chosen.value != "None");
        ToolbarController.InitializeSlider(0f, duration, 0f);
    }

    /// <summary>
    /// The charts, graphs and carousels that can be shown, and the chart title.
    /// </summary>
    public void InitializeChartAndGraphTab()
    {
        objectToDisplayDrop.choices = IVE_MainChart.ChartDataManager.Content();
        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        // With no chart data, both the dropdown and the title field show empty defaults.
        objectToDisplayDrop.SetValueWithoutNotify(chartData != null ? chartData.CurrentContent.Label : "None");
        ShowTitleField.SetValueWithoutNotify(chartData != null ? chartData.Option.Text3d : "");
    }

    /// <summary>
    /// The scores of the stands shown; a new score plays the chart.
    /// </summary>
    public void InitializeScoreTab()
    {
        scoreContainer.Clear();
        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData == null)
        {
            return;
        }
        foreach (BelneTec.InfoStand stand in chartData.GetCurrentStands())
        {
            var score = new ScoreTableElementController(stand.name, stand.Score);
            // The handler captures this row's stand. Each change writes the new score into the
            // stand and then plays the chart again.
            score.OnChangingScoreTableField += value =>
            {
                stand.Score = value;
                IVE_MainChart.ChartDataManager.Play();
            };
            scoreContainer.Add(score.VisualElement);
        }
    }

    #endregion
}
