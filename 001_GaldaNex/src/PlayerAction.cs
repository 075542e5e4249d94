/*
 * Runs the presentation player as a single MonoBehaviour instance that keeps its cached scene,
 * view and carousel in step with IVE_Main.manager and drives the PlayerController window. Start
 * waits for IVE_Main to initialize, then subscribes handlers for timeline and spline playback,
 * camera transitions between views, chart fades and chart title saving to the controller's events.
 * When a cached value no longer matches the manager, UpdateCurrents rebuilds the per-view cameras
 * and reinitializes the controller's tabs. FixedUpdate polls for such mismatches, but only after
 * Start has set Started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BezierSolution;
using Crest;
using UnityEngine;
using UnityEngine.UIElements;
using System.Xml.Linq;
using Action = System.Action;

public class PlayerAction : MonoBehaviour
{
    /// <summary>
    /// Camera on this same object. Start assigns it, so the Display property works only after Start
    /// has reached that point.
    /// </summary>
    private Camera UI_Camera;
    /// <summary>
    /// Start sets this to this object's own PlayerAction, and Enable toggles it on and off.
    /// </summary>
    protected PlayerAction script;
    public List<Camera> CameraList { get; protected set; } = new List<Camera>();
    /// <summary>
    /// Start replaces this with a camera on a child object. CreateCameras copies Camera.main's
    /// settings into it.
    /// </summary>
    public Camera NextCameraView { get; protected set; } = new Camera();

    /// <summary>
    /// The three cached values below are compared by reference with the manager's current ones to
    /// detect a scene, view or carousel change.
    /// </summary>
    private GaldaNex.Scene currentScene;
    private GaldaNex.View currentView;
    private GaldaNex.Carousel currentCarousel;

    private static PlayerAction _instance;

    private GaldaNex.Timeline currentTimeline;
    private GaldaNex.Spline currentSpline;
    /// <summary>
    /// Holds the last MoveTo started, so that StopMoveTo can stop it.
    /// </summary>
    private IEnumerator moveToCoroutine = null;
    /// <summary>
    /// Length of the transition, read from the slider when MoveTo begins. It is written back to the
    /// slider when the move finishes or is stopped.
    /// </summary>
    private float moveToDuration;

    /// <summary>
    /// The Instance of the player script.
    /// </summary>
    public static PlayerAction Instance
    {
        get { return _instance; }
    }

    public int Display
    {
        get { return UI_Camera.targetDisplay; }
        // Keeps the UI camera and the UI panel on the same display. It reads controller, so it is
        // only usable after Start has assigned controller.
        set { UI_Camera.targetDisplay = value; controller.Document.panelSettings.targetDisplay = value; }
    }

    public PlayerController controller { get; protected set; }
    
    public bool Started { get; protected set; }
    /// <summary>
    /// Keeps the first instance and destroys the game object of any later duplicate.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }
    /// <summary>
    /// Player starting void.
    /// </summary>
    private IEnumerator Start()
    {
        script = GetComponent<PlayerAction>();

        UIManager.HideWindow<PlayerController>();
        // Everything below depends on IVE_Main and its manager, so the window stays hidden until
        // initialization is done.
        yield return new WaitUntil(() => IVE_Main.Initialized);
        
        Engine.keyboard.KeyboardEnabled = true;
        Engine.keyboard.MouseEnabled = true;

        UI_Camera = GetComponent<Camera>();

        // NextCameraView
        GameObject goNextCameraView = new GameObject("NextCameraView");
        goNextCameraView.transform.SetParent(transform);
        NextCameraView = goNextCameraView.AddComponent<Camera>();
        // Uses display 3, the same display index that CreateCameras gives the per-view cameras.
        NextCameraView.targetDisplay = 3;

        controller = UIManager.GetWindowController<PlayerController>();

        controller.CreateCurrentView();
        // currentScene is still null here, so Init's UpdateCurrents does a full rebuild whenever
        // the manager already has a current scene.
        Init();

        controller.CameraViewButtonStatusController.OnClick += UpdateCameraView;
        controller.CurrentCameraViewButtonStatusController.OnClick += UpdateCurrentCameraView;
        
        controller.OnNextView += () => StartCoroutine(UpdateCameraViewTextures());
        controller.OnSceneChanged += (string scene) => StartCoroutine(OnSceneChanged(scene));
        controller.OnObjectToDisplayDrop += (string value) => StartCoroutine(OnShowGraph(value));

        // Applies the typed title to the current chart's 3D text without saving anything. Nothing
        // happens when no chart data exists.
        controller.OnShowTitleBtn += () =>
        {
            var option = IVE_MainChart.ChartDataManager.GetChartData();
            if (option != null)
            {
                option.Option.Text3d = controller.ShowTitleField.value;
                IVE_MainChart.ChartDataManager.UpdateTextController();
            }
        };

        // Persists the title by replacing the scene's "chart" element. The new element goes right
        // after "environment" if that element exists, and otherwise becomes the scene's first
        // child. The manager then saves.
        controller.OnSaveTitleBtn += () =>
        {
            var option = IVE_MainChart.ChartDataManager.GetChartData();
            if (option != null)
            {
                option.Option.Text3d = controller.ShowTitleField.value;
                XElement scene = IVE_Main.manager.GetCurrentSceneElement();
                XElement chartElement = scene.Element("chart"); 
                if (chartElement != null)
                    chartElement.Remove();
                
                XElement environment = scene.Element("environment");
                if (environment != null)
                {
                    environment.AddAfterSelf(option.Option.GetElement());
                }
                else
                {
                    scene.AddFirst(option.Option.GetElement());
                }

                IVE_Main.manager.Save();
            }
        };

        controller.OnGoNextButton += OnNextView;
        controller.OnStopCameraButton += StopMoveTo;

        controller.ToolbarController.OnPlayButton += OnPlayTimelineSpline;
        controller.ToolbarController.OnStopButton += (evt) => StartCoroutine(OnStopTimelineSpline());
        controller.ToolbarController.OnPlaySlider += OnPlaySliderTimelineSpline;
        
        UIManager.ShowWindow<PlayerController>(false);

        // Set here, after controller is assigned, because the setter writes to
        // controller.Document.
        Display = 0;

        Started = true;
    }

    private void SetCurrentTimelineSpline()
    {
        currentTimeline = null;
        currentSpline = null;
        // Get the timeline and spline to play
        currentTimeline = currentScene.Timelines.Find(x => x.id == controller.SelectTimelineDrop.value);
        currentSpline = currentScene.Splines.Find(x => x.id == controller.SelectSplineDrop.value);
    }
    
    /// <summary>
    /// Scrubbing passes the slider value to the timeline as an absolute time. The spline gets a
    /// fraction instead: a value of 5 with a duration of 20 gives Position(0.25). Afterwards the
    /// three caches are refreshed straight from the manager, so FixedUpdate sees no mismatch from
    /// the scrub.
    /// </summary>
    private void OnPlaySliderTimelineSpline(ChangeEvent<float> evt)
    {
        SetCurrentTimelineSpline();
        
        if (currentTimeline != null)
        {
            IVE_Timeline.Instance.Timeline(currentTimeline, evt.newValue, true);
        }
        if (currentSpline != null)
        {
            currentSpline.Position(evt.newValue/currentSpline.duration);
        }
        currentScene = IVE_Main.manager.GetCurrentScene();
        currentView = IVE_Main.manager.GetCurrentView();
        currentCarousel = IVE_Main.manager.GetCurrentCarousel();
    }

    private void OnPlayTimelineSpline(ClickEvent clickEvent)
    {
        SetCurrentTimelineSpline();
        
        // Play timeline or spline
        if (currentTimeline != null)
        {
            IVE_Timeline.Instance.Play(currentTimeline, false, 0f);
            StartCoroutine(PlayTimeline());
        }
        else if (currentSpline != null)
        {
            StartCoroutine(IVE_Timeline.Instance.PlaySpline(currentSpline, currentSpline.duration, 0f));
            StartCoroutine(PlaySpline());
        }
    }

    /// <summary>
    /// Stops whichever of the two was selected. It waits two frames before rewinding the timeline
    /// to 0, then resets the toolbar slider to 0.
    /// </summary>
    private IEnumerator OnStopTimelineSpline()
    {
        // Stop timeline or spline
        if (currentTimeline != null)
        {
            currentTimeline.playing = false;
            IVE_Timeline.Instance.Stop(currentTimeline, true, false);
        }
        if (currentSpline != null)
        {
            currentSpline.playing = false;
            currentSpline.Position(0f);
        }

        yield return null;
        yield return null;
        
        if (currentTimeline != null)
        {
            IVE_Timeline.Instance.Timeline(currentTimeline, 0f, true);
        }

        controller.ToolbarController.UpdateSlider(0f);
    }

    /// <summary>
    /// Finishes once the timeline reports playing. Nothing runs after the wait.
    /// </summary>
    private IEnumerator PlayTimeline()
    {
        yield return new WaitUntil(() => currentTimeline.playing);
    }
    
    private IEnumerator PlaySpline()
    {
        yield return new WaitUntil(() => currentSpline.playing);
    }

    /// <summary>
    /// On Next View.
    /// </summary>
    private void OnNextView()
    {
        if (IVE_Gesture.carousel != null)
            IVE_Gesture.carousel.Attach(true);
        
        // NextViewIndex must be a valid index into the current scene's viewList.
        var next = currentScene.viewList[controller.NextViewIndex];
        
        moveToCoroutine = MoveTo(next);
        StartCoroutine(moveToCoroutine);
    }

    /// <summary>
    /// The duration slider serves as both input and progress display. With a 4 second move and 1.5
    /// seconds left, the slider shows 2.5. The loop polls once per fixed step.
    /// </summary>
    private IEnumerator MoveTo(GaldaNex.View view)
    {
        moveToDuration = controller.TransitionDurationSlider.value;
        
        StartCoroutine(IVE_Timeline.Instance.CameraMove(currentView, view, moveToDuration, true, CameraMovement.MovementInterpolation.Smootherstep));
        
        while (Engine.cameraMovement.MovementTimeLeft > 0)
        {
            controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration - Engine.cameraMovement.MovementTimeLeft);
            controller.SetRemainingTransitionTime(Engine.cameraMovement.MovementTimeLeft);
            yield return new WaitForFixedUpdate();
        }
            
        // After the move, the slider is restored to the full duration and the caches are
        // refreshed. The current-view texture is then re-rendered before camera movement is
        // disabled.
        controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration);
        controller.SetRemainingTransitionTime(0);
        controller.IsTransitionActive = false;
        UpdateCurrents();

        StartCoroutine(UpdateCurrentCameraViewTexture());
        Engine.cameraMovement.enabled = false;
    }

    /// <summary>
    /// Stops the move before it completes. Unlike the normal end of MoveTo, this does not call
    /// UpdateCurrents or clear IsTransitionActive.
    /// </summary>
    private void StopMoveTo()
    {
        Engine.cameraMovement.StopMove();
        StopCoroutine(moveToCoroutine);
        controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration);
        controller.SetRemainingTransitionTime(0);
        Engine.cameraMovement.enabled = false;
    }

    /// <summary>
    /// Camera init.
    /// </summary>
    public void Init()
    {
        controller.Initialize(IVE_Main.manager.Scenes);
        UpdateCurrents();
    }

    private IEnumerator OnSceneChanged(string scene)
    {
        // Scene changes requested before initialization are ignored.
        if (!IVE_Main.Initialized)
            yield break;
        
        IVE_Main.manager.SetScene(scene);
        // Waits one frame after SetScene before reading the manager's current scene, view and
        // carousel.
        yield return null;
        UpdateCurrents();
    }

    private IEnumerator OnShowGraph(string graph)
    {
        // Parsing ignores case. Dropdown text that names no FadeEffect falls back to SCALE, and
        // the same applies to the out effect below.
        if (!Enum.TryParse(controller.EffectInDrop.value, true, out BelneTec.FadeEffect fadeEffectIn))
            fadeEffectIn = BelneTec.FadeEffect.SCALE;
        
        if (!Enum.TryParse(controller.EffectOutDrop.value, true, out BelneTec.FadeEffect fadeEffectOut))
            fadeEffectOut = BelneTec.FadeEffect.SCALE;
        
        yield return StartCoroutine(
            IVE_MainChart.ChartDataManager.FadeObjects( 
                graph,
                new ChartDataManager.Fading(controller.EffectInDurationSlider.value, fadeEffectIn),
                new ChartDataManager.Fading(controller.EffectOutDurationSlider.value, fadeEffectOut),
                null
            )
        );
        
        // Runs only after the fade coroutine has completed.
        controller.InitializeCarouselTab();
    }

    /// <summary>
    /// Enables or disables the view cameras and this script.
    /// </summary>
    public void Enable(bool mode)
    {
        foreach (Camera c in CameraList)
        {
            c.enabled = mode;
        }
        controller.CurrentViewCamera.enabled = mode;
        
        script.enabled = mode;
    }

    /// <summary>
    /// Updates the scene, views and carousel.
    /// </summary>
    void UpdateCurrents()
    {
        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            currentScene = IVE_Main.manager.GetCurrentScene();
            controller.SetCurrentScene(currentScene);
            controller.InitBooks(currentScene);

            CreateCameras();

            if (currentScene != null)
            {
                controller.SetViewList(currentScene.viewList);
            }
            else
            {
                controller.SetViewList(new List<GaldaNex.View>());
            }

            UpdateViews();
            controller.UpdateCurrentView();
            IVE_MainChart.ChartDataManager.ResetFading(BelneTec.FadeEffect.SCALE);

            controller.InitializeCarouselTab();
            controller.InitializeTimelineTab();
            controller.InitializeChartAndGraphTab();
            controller.InitializeScoreTab();
            controller.ShowFirstTab();
            UpdateCameraViews();
        }

        // UpdateViews stores the new current view, so this check matches on the next call.
        if (currentView != IVE_Main.manager.GetCurrentView())
        {
            UpdateViews();
            controller.InitializeCarouselTab();
            controller.ShowFirstTab();
        }

        if (currentCarousel != IVE_Main.manager.GetCurrentCarousel())
        {
            currentCarousel = IVE_Main.manager.GetCurrentCarousel();
            controller.InitializeCarouselTab();
            controller.ShowFirstTab();
        }
    }

    /// <summary>
    /// The caches are refreshed even when there is no scene. The next view wraps around: with 3
    /// views and current view 2, the next view is 0.
    /// </summary>
    void UpdateViews()
    {
        currentView = IVE_Main.manager.GetCurrentView();
        currentCarousel = IVE_Main.manager.GetCurrentCarousel();

        if (currentScene == null)
            return;
        
        controller.SetCurrentViewLabel(currentScene.currentView);
        controller.SetNextView((currentScene.currentView + 1 >= currentScene.viewList.Count) ? 0 : (currentScene.currentView + 1));        
    }

    /// <summary>
    /// Clearing the caches forces a full rebuild in UpdateCurrents whenever the manager has a
    /// current scene. A null current scene equals the cleared cache, so no rebuild happens then.
    /// </summary>
    public void Reset()
    {
        currentScene = null;
        currentView = null;
        currentCarousel = null;
        
        UpdateCurrents();
    }

    /// <summary>
    /// Cameras for the previous scene are destroyed immediately, and then one camera is made per
    /// view in viewList order. Each copies Camera.main, gets the view's own camera settings and has
    /// MSAA and HDR turned off.
    /// </summary>
    void CreateCameras()
    {
        foreach (Camera c in CameraList)
        {
            DestroyImmediate(c.gameObject);
        }
        CameraList.Clear();

        if (currentScene != null)
        {
            foreach (GaldaNex.View v in currentScene.viewList)
            {
                // Create a new camera
                GameObject goCamera = new GameObject(v.id);
                goCamera.transform.SetParent(transform);

                Camera cam = goCamera.AddComponent<Camera>();
                cam.CopyFrom(Camera.main);
                cam.targetDisplay = 3;
                cam.allowMSAA = false;
                cam.allowHDR = false;
                v.camera.ApplyTo(cam);
                CameraList.Add(cam);
            }
        }
        
        // Runs even when there is no scene, so NextCameraView always ends up matching
        // Camera.main's settings.
        NextCameraView.CopyFrom(Camera.main);
    }

    void UpdateCameraViews()
    {
        StartCoroutine(UpdateCameraViewTextures());
        StartCoroutine(UpdateCurrentCameraViewTexture());
    }
    
    /// <summary>
    /// Skipped while the camera view button is selected, because UpdateCameraView then keeps the
    /// cameras on. Otherwise it waits for any running render-texture update and enables the cameras
    /// during the reset, then turns them off again.
    /// </summary>
    public IEnumerator UpdateCameraViewTextures()
    {
        if (controller.CameraViewButtonStatusController.IsSelected)
            yield break;

        yield return new WaitWhile(() => controller.UpdateRenderTextures_Running);
        controller.UpdateRenderTextures_Running = false;
        yield return new WaitForFixedUpdate();
        EnableCameraView(true);
        StartCoroutine(controller.ResetRenderTextures());
        yield return new WaitWhile(() => controller.ResetRenderTextures_Running);
        EnableCameraView(false);
    }

    /// <summary>
    /// Skipped while the current-view button is selected. Otherwise the current view camera is on
    /// for about one frame, so it renders once.
    /// </summary>
    IEnumerator UpdateCurrentCameraViewTexture()
    {
        if (controller.CurrentCameraViewButtonStatusController.IsSelected)
            yield break;
        
        yield return null;
        UpdateCurrentCameraView(true);
        yield return null;
        UpdateCurrentCameraView(false);
    }
    
    void EnableCameraView(bool enabled)
    {
        NextCameraView.enabled = enabled;
        
        for (int i = 0; i < CameraList.Count; i++)
        {
            CameraList[i].enabled = enabled;
        }
    }

    /// <summary>
    /// Button handler. When selected, the cameras stay enabled while the controller updates its
    /// render textures. When deselected, the running flag is cleared and the cameras are turned
    /// off.
    /// </summary>
    void UpdateCameraView(bool enabled)
    {
        if (enabled)
            StartCoroutine(controller.UpdateRenderTextures());
        else
            controller.UpdateRenderTextures_Running = false;

        EnableCameraView(enabled);
    }

    void UpdateCurrentCameraView(bool enabled)
    {
        controller.CurrentViewCamera.enabled = enabled;
    }
    
    protected void FixedUpdate()
    {
        if (!IVE_Main.Initialized)
        {
            return;
        }
        
        if (!Started)
            return;

        // No rebuilds happen during timeline playback, even if playback changes the current view.
        if (IVE_Timeline.Instance.Playing)
            return;

        if (currentScene != IVE_Main.manager.GetCurrentScene() || currentView != IVE_Main.manager.GetCurrentView() || currentCarousel != IVE_Main.manager.GetCurrentCarousel())
        {
            // Rebuilds only if some scene in manager.Scenes has the same Go as the cached scene.
            // When the cached scene is null, the comparison is made against null.
            if (IVE_Main.manager.Scenes.Find(x => x.Go == currentScene?.Go) != null)
            {
                UpdateCurrents();
            }
            
        }

    }
}
