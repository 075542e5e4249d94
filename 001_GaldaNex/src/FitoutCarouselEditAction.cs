/*
 * Edits the carousels of the current scene through a window and applies each edit live to the
 * carousel's GameObject. Start waits for the ActionManager, then wires the window controller's
 * events to handlers that change both the transform and EditedConfig. OriginalConfig is the
 * baseline that Reset restores and that Changes compares against. ApplyChanges writes a rename or
 * a changed config into the scene XML through IVE_Main.manager and saves it. FixedUpdate polls the
 * manager's current scene and carousel, and reinitializes when either changes.
 */
using Ookii.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using BelneTec;
using GaldaNex;

public class FitoutCarouselEditAction : BaseAction
{	
    /// <summary>
    /// Assigned only in Start after the ActionManager wait. Open and every handler dereference it,
    /// so they depend on Start having reached that point.
    /// </summary>
    private FitoutCarouselEditController controller;
    /// <summary>
    /// A single shared placeholder. UpdatePylon shows it only while the current carousel has no
    /// items, and UpdateCurrentElements moves it to the carousel's position.
    /// </summary>
    public static GameObject Pylon_Carousel;
    /// <summary>
    /// Read by Position and the gizmo drag handler to choose between world coordinates and
    /// camera-relative offsets.
    /// </summary>
    public override bool GlobalCoordinate => controller.positionV3Controller.GlobalCoordinate;
    /// <summary>
    /// Defaults to C and is replaced by the "SwitchCarousel" engine setting only when the engine
    /// starts.
    /// </summary>
    KeyCode CarouselKeyCode;
    private Scene currentScene;
    private Carousel currentCarousel;
    /// <summary>
    /// The configuration taken in InitCarousels. Reset restores it, and ApplyChanges updates it
    /// after a save so that Changes returns false again.
    /// </summary>
    private CarouselConfig OriginalConfig;
    /// <summary>
    /// The working copy that the sliders and gizmo handlers modify. It is null whenever the scene
    /// has no current carousel.
    /// </summary>
    private CarouselConfig EditedConfig;

    IEnumerator Start()
    {
		// base.Start and the gizmo wiring below need the ActionManager singleton to be running
		// first.
		yield return new WaitUntil(() => ActionManager.Instance.Started);

		base.Start();

		Pylon_Carousel = Instantiate(Resources.Load("Pylon_Carousel", typeof(GameObject))) as GameObject;
		
		if (!Pylon_Carousel) {
			Debug.LogError("Could not Instantiate Pylon_Carousel as GameObject");
		} else {
			// Kept hidden until UpdatePylon decides that the current carousel has no items to
			// show.
			Pylon_Carousel.SetActive(false);
		}
		

		controller = UIManager.GetWindowController<FitoutCarouselEditController>();
        InitWindowController(controller);
        controller.OnAddCarouselBtn += OnAddCarousel;
        controller.OnNextCarouselBtn += () =>
        {
            // SaveQuestion runs before the switch, so pending edits of the old carousel are
            // handled before InitCarousels overwrites OriginalConfig and EditedConfig.
            SaveQuestion();
            currentCarousel = currentScene.NextCarousel();
            InitCarousels();
        };
        controller.OnNextConfigurationBnt += () =>
        {
            IVE_Main.SwitchCarouselConfig();
            // The placement is staged in temp because the next line overwrites EditedConfig with
            // the newly selected config. Reapplying temp keeps pos, rot and scale unchanged across
            // a configuration switch.
            Place temp = new Place();
            temp.CopyFrom(EditedConfig.place);

            EditedConfig.CopyFrom(currentCarousel.GetCurrentConfig());
            if(currentCarousel.WheelCarousel != null) currentCarousel.WheelCarousel.Scroll = IVE_Gesture.carousel;
            temp.SetTransform(currentCarousel.go.transform);            
            EditedConfig.place.CopyFrom(temp);

            // The sliders are refreshed from the merged config, and the title shows whether it now
            // differs from OriginalConfig.
            controller.AmplitudV3Controller.SetValue(EditedConfig.amplitud);
            controller.positionV3Controller.SetValue(EditedConfig.place.pos);
            controller.rotationV3Controller.SetValue(EditedConfig.place.rot);
            controller.scaleV3Controller.SetValue(EditedConfig.place.scale);
            controller.UpdateTitle(currentCarousel, Changes());
        };
        controller.OnFirstItemValueChanged += (value) =>
        {
            // startingItem is stored as an index into itemList, found by item id. FindIndex gives
            // -1 when no item has that id.
            EditedConfig.startingItem = currentCarousel.itemList.FindIndex(x => x.id == value);
            currentCarousel.WheelCarousel.Scroll.SetObject(value);
            controller.UpdateTitle(currentCarousel, Changes());
        };
        controller.OnSelectCarouselDropChanged += (value) =>
        {
            SaveQuestion();
            currentCarousel = currentScene.SetCarousel(value);
            InitCarousels();
        };
        controller.OnAmplitudChanged += (value) =>
        {
            // The amplitude is applied to the live gesture carousel and recorded for saving in the
            // same step.
            IVE_Gesture.carousel.SetAmplitud(value);
            EditedConfig.amplitud = value;
        };
        controller.OnCoordinateButtonClicked += (global) =>
        {
            OnCoordinateButtonClicked(global);
        };
        controller.OnPositionChanged += (value) =>
        {            
            Position(value);
        };
        controller.OnRotationChanged += (value) =>
        {                        
            // The chained assignment sets the transform and EditedConfig to the same rotation.
            currentCarousel.go.transform.eulerAngles = EditedConfig.place.rot = value;
        };
        controller.OnScaleChanged += (value) =>
        {            
            currentCarousel.go.transform.localScale = EditedConfig.place.scale = value;
            ActionManager.Instance.TransformGizmos.ResetScale(1);
            // While a slider drag is in progress, the collider is rebuilt once in OnScaleEnd
            // instead of on every value.
            if (!ScalingBySlider) StartCoroutine(IVE_Main.UpdateCarouselCollider(currentCarousel));
        };
        controller.OnScaleBegin += (Vector3 _) =>
        {
            ScalingBySlider = true;
        };
        controller.OnScaleEnd += (Vector3 _) => {
            StartCoroutine(IVE_Main.UpdateCarouselCollider(currentCarousel));
            ScalingBySlider = false;
        };
        controller.OnResetBtn += Reset;
        controller.OnApplyChangesBtn += ApplyChanges;
        controller.OnRemoveCarouselBtn += () =>
        {
            // Removal happens only when the user answers Yes to the confirmation box.
            if (WindowsMessageBox.Request("Vuoi rimuovere il carousel " + currentCarousel.id + " dalla scena " + currentScene.id + "?", "Richiesta") == System.Windows.Forms.DialogResult.Yes) RemoveCarousel();
        };
        // Undoes each subscription made in Open, so repeated open and close cycles do not stack
        // handlers. Setting enabled to false also stops the FixedUpdate polling.
        CloseWindowController.OnHideWindow += () =>
        {
            Pylon_Carousel.SetActive(false);
            ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
            ActionManager.Instance.TransformGizmos.OnRotate -= TransformGizmos_OnRotate;
            ActionManager.Instance.TransformGizmos.OnScale -= TransformGizmos_OnScale;
            ActionManager.Instance.TransformGizmos.OnBegin -= TransformGizmos_OnBegin;
            ActionManager.Instance.TransformGizmos.OnEnd -= TransformGizmos_OnEnd;
            ActionManager.Instance.HideAxes();
            enabled = false;
        };

        CarouselKeyCode = KeyCode.C;

        // If the engine fails to start, the key binding stays at its default.
        yield return new WaitUntil(() => Engine.HasStarted || Engine.Failed);

        if (Engine.HasStarted) Engine.setting.getKeyCodeVal("SwitchCarousel", ref CarouselKeyCode);
    }
    public void Open(string id)
    {
        // Open runs first so the current carousel is initialized. The dropdown is then set without
        // notification, so OnSelectCarouselDropChanged does not fire and only the displayed value
        // changes.
        Open();
        controller.SelectCarouselDrop.SetValueWithoutNotify(id);
    }
    public override void Open()
    {
        // Re-enables the component, which resumes the FixedUpdate polling stopped by the hide
        // handler.
        enabled = true;
        ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
        ActionManager.Instance.TransformGizmos.OnRotate += TransformGizmos_OnRotate;
        ActionManager.Instance.TransformGizmos.OnScale += TransformGizmos_OnScale;
        ActionManager.Instance.TransformGizmos.OnBegin += TransformGizmos_OnBegin;
        ActionManager.Instance.TransformGizmos.OnEnd += TransformGizmos_OnEnd;
        // forceInit makes InitCarousels run even when the scene and carousel are unchanged since
        // the window was last open.
        UpdateCurrentElements(true);
        UIManager.ShowWindow<FitoutCarouselEditController>(10f, 40f, false);
    }   
    /// <summary>
    /// Puts the carousel back to OriginalConfig: its transform, its config index and the gesture
    /// carousel's amplitude. EditedConfig becomes a fresh copy of OriginalConfig, so Changes
    /// reports nothing, and the gizmo is reattached with uniform scaling only. With no baseline,
    /// only the axes are hidden.
    /// </summary>
    protected override void Reset()
    {        
        if (OriginalConfig != null)
        {            
            OriginalConfig.place.SetTransform(currentCarousel.go.transform);
            currentCarousel.SetCurrentConfig(OriginalConfig.index);
            if (IVE_Gesture.carousel != null) IVE_Gesture.carousel.SetConfig(OriginalConfig.index, OriginalConfig.amplitud);
            EditedConfig = new CarouselConfig();
            EditedConfig.CopyFrom(OriginalConfig);
            StartCoroutine(IVE_Main.UpdateCarouselCollider(currentCarousel));
            ActionManager.Instance.SetObjectToDrag(currentCarousel.go, true, false, true, 1);
            ActionManager.Instance.TransformGizmos.OnlyOverallScale = true;            
        }
        else ActionManager.Instance.HideAxes();
        controller.Initialize(currentCarousel);
        Resetting = false;
    }
    /// <summary>
    /// The origin for camera-relative offsets, captured when the user switches to local
    /// coordinates.
    /// </summary>
    Vector3 cameraCoordinateStartPos;
    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionV3Controller.SetValue(currentCarousel.go.transform.position);           
        }
        else
        {
            // In local mode the fields show offsets from this captured point, so they restart at
            // zero.
            cameraCoordinateStartPos = currentCarousel.go.transform.position;
            controller.positionV3Controller.SetValue(Vector3.zero);
        }
    }
    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedConfig.place.pos = value;
            currentCarousel.go.transform.position = value;
        }
        else
        {
            // Each component moves along a camera axis. For example, with the camera turned 90°
            // about Y, right is (0,0,-1) and forward is (1,0,0), so the value (2,0,1) from a start
            // of (0,0,0) gives (1,0,-2).
            Vector3 newPos = cameraCoordinateStartPos +
                Camera.main.transform.right.normalized * value.x +
                Camera.main.transform.up.normalized * value.y +
                Camera.main.transform.forward.normalized * value.z;

            EditedConfig.place.pos = newPos;
            currentCarousel.go.transform.position = newPos;
        }
        // The gizmo follows the carousel so that later drags start from the new spot.
        ActionManager.Instance.TransformGizmos.transform.position = EditedConfig.place.pos;
    }
    private void TransformGizmos_OnDrag(Vector3 value)
    {
        // A gizmo drag reports an absolute world position, so the position controller is reset
        // with ResetGlobalCoordinate before that value is shown.
        if (!GlobalCoordinate) {
            controller.positionV3Controller.ResetGlobalCoordinate();
        }                   
        EditedConfig.place.pos = value;        
        controller.positionV3Controller.SetValue(value);
    }
    private void TransformGizmos_OnRotate(Vector3 value)
    {
        EditedConfig.place.rot = value;
        controller.rotationV3Controller.SetValue(value);
    }
    private void TransformGizmos_OnScale(Vector3 value)
    {
        EditedConfig.place.scale = value;
        controller.scaleV3Controller.SetValue(value);
    }

    /// <summary>
    /// Shared by the slider and gizmo paths. It is true between a begin and an end event, and it
    /// suppresses collider rebuilds during a continuous scale.
    /// </summary>
    bool ScalingBySlider;
    private void TransformGizmos_OnBegin()
    {
        ScalingBySlider = true;
    }

    private void TransformGizmos_OnEnd()
    {
        StartCoroutine(IVE_Main.UpdateCarouselCollider(currentCarousel));
        ScalingBySlider = false;
    }

    void OnAddCarousel()
    {
        // The id comes from the local time to the second. A second add within the same second
        // produces the same id, which CarouselExist rejects with a message.
        string id = "Carousel_" + DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        if (!CarouselExist(id))
        {
            Carousel carousel = new Carousel();
            carousel.id = id;
            carousel.Init(currentScene.Carousels.transform);
            carousel.SetConfigPosFrom(Camera.main);
            currentScene.carouselList.Add(carousel);
            // Count - 1 is the index of the carousel just appended.
            currentCarousel = currentScene.SetCarousel(currentScene.carouselList.Count - 1);
            currentScene.SetAllCarousel();
            carousel.go.SetActive(value: true);
            IVE_Main.manager.GetCurrentSceneElement().Element("Carousels").Add(carousel.GetElement());
            // Each view gets a reference to the new carousel, both in its runtime list and in the
            // scene XML, so that both stay in sync before the save.
            foreach (View view in currentScene.viewList)
            {
                view.carousels.Add(id);
                //-- Settings real time  
                XElement view2 = new XElement("carousel");
                view2.SetAttributeValue("id", carousel.id);
                IVE_Main.manager.GetViewElement(currentScene.id, view.id).Add(view2);
            }
            IVE_Main.manager.Save();
            currentScene.SetCarousel(carousel.id);            
            InitCarousels();
        }
    }
    /// <summary>
    /// Reports a taken name to the user itself, so callers only need to skip the action.
    /// </summary>
    bool CarouselExist(string name)
    {
        bool flag = currentScene.carouselList.Find((Carousel x) => x.id == name) != null;
        if (flag)
        {
            Engine.Message("Esiste gia' un Carousel di nome " + name);
        }
        return flag;
    }
    void RemoveCarousel()
    {
        // The carousel is removed from the XML, the gesture carousel and the runtime lists. It is
        // then saved, and a forced refresh picks whatever carousel the scene now reports as
        // current.
        var res = IVE_Main.manager.GetCurrentSceneCarouselElement();
        if (res != null) res.Remove();
        IVE_Gesture.carousel = null;
        Scene scene = IVE_Main.manager.GetCurrentScene();
        scene.carouselList.Remove(currentCarousel);
        scene.Reset();
        Destroy(currentCarousel.go);
        foreach (View view in scene.viewList)
        {
            view.carousels.Remove(currentCarousel.id);
        }
        foreach (var view in IVE_Main.manager.GetCurrentSceneElement().Element("Views").Elements("view"))
        {
            foreach (var carousel in view.Elements("carousel"))
            {
                if (carousel.Attribute("id").Value == currentCarousel.id)
                {
                    carousel.Remove();
                }
            }
        }
        scene.SetAllCarousel();
        IVE_Main.manager.Save();
        ActionManager.Instance.HideAxes();
        UpdateCurrentElements(true);
    }

    /// <summary>
    /// Rebuilds the dropdown from the scene's list. If no carousel is current, it falls back to the
    /// first one. It then takes the baseline and applies Reset; with an empty scene it clears both
    /// configs.
    /// </summary>
    void InitCarousels()
    {
        controller.SelectCarouselDrop.choices.Clear();
        foreach (Carousel carousel in currentScene.carouselList)
        {
            controller.SelectCarouselDrop.choices.Add(carousel.id);
        }
        if (currentCarousel == null && currentScene.carouselList.Count != 0)
        {
            currentCarousel = currentScene.carouselList[0];
            currentCarousel.go.SetActive(value: true);
            currentScene.SetCarousel(currentCarousel.id);
        }
        if (currentCarousel != null)
        {
            OriginalConfig = currentCarousel.GetCurrentConfig();
            currentScene.ViewCarousel(ViewType.VIEW);
            // adc holds a prompt naming this carousel. It is set to empty when there is no
            // carousel.
            adc = "Vuoi salvare le modifiche del Carousel " + currentCarousel.id + "?";
            controller.SelectCarouselDrop.SetValueWithoutNotify(currentCarousel.id);
            Reset();
        }
        else
        {
            OriginalConfig = null;
            EditedConfig = null;
            adc = "";
        }
        UpdatePylon();
        controller.Initialize(currentCarousel);
    }
    void UpdatePylon()
    {
        if (!Pylon_Carousel) {
            return;
        }

        // The pylon is visible only when the current carousel exists and has zero items.
        if (currentCarousel != null && currentCarousel.itemList.Count == 0)
        {
            Pylon_Carousel.SetActive(true);
        }
        else
        {
            Pylon_Carousel.SetActive(false);
        }
    }
    /// <summary>
    /// Handles two independent parts. A rename happens when the name field differs from the id and
    /// is not taken. A config write happens when Changes reports a difference. Save and
    /// reinitialization run only if either part did something.
    /// </summary>
    protected override void ApplyChanges()
    {
        bool flag = false;
        string text = controller.CarouselNameField.text;
        if (text != currentCarousel.id && !CarouselExist(text))
        {            
            var scene = IVE_Main.manager.GetCurrentScene();
            var sceneElement = IVE_Main.manager.GetCurrentSceneElement();     
            var o = "Carousels" + Path.AltDirectorySeparatorChar + currentCarousel.id;
            var n = "Carousels" + Path.AltDirectorySeparatorChar + text;
            var cho = "Chart" + Path.AltDirectorySeparatorChar + currentCarousel.id;
            var chn = "Chart" + Path.AltDirectorySeparatorChar + text;
            var timelines = new List<Timeline>();
            foreach (var timeline in scene.Timelines)
            {
                foreach (var track in timeline.Tracks)
                {
                    // Paths are compared with '/' after normalizing. For example, with o =
                    // "Carousels/A", the track "Carousels\A\img.png" becomes
                    // "Carousels/A/img.png", matches the prefix "Carousels/A/" and is rewritten to
                    // "Carousels/B/img.png". "Carousels/AB/x" does not match because of the
                    // separator check.
                    var trackPath = track.Item.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (trackPath == o || trackPath.StartsWith(o + Path.AltDirectorySeparatorChar)) {
                        track.Item = n + trackPath.Substring(o.Length);
                        // Collects the timelines with a rewritten track, so only those are
                        // reinitialized by InitTimeline below.
                        timelines.Add(timeline);
                    }
                    if (trackPath == cho || trackPath.StartsWith(cho + Path.AltDirectorySeparatorChar))
                    {
                        track.Item = chn + trackPath.Substring(cho.Length);
                        timelines.Add(timeline);
                    }
                }
            }
            var carouselIndex = 0;
            var chart = IVE_MainChart.ChartDataManager.GetChartData();
            if (chart != null)
            {
                if (chart.CurrentContent.Label == currentCarousel.id) {
                    chart.CurrentContent.Label = text;
                }
                
                // The chart's option list and its XML Carousel entry are renamed together when the
                // old id is present.
                carouselIndex = chart.Option.Carousels.FindIndex(x => x == currentCarousel.id);                
                if (carouselIndex >= 0)
                {
                    chart.Option.Carousels[carouselIndex] = text;
                    var xelem = sceneElement.Element("chart").Elements("Carousel").FirstOrDefault(carousel => carousel.Attribute("id").Value == currentCarousel.id);
                    if (xelem != null) xelem.SetAttributeValue("id", text);
                }
            }
            var xviews = sceneElement.Element("Views");
            // View references to the carousel are renamed in the XML here and in the runtime View
            // lists just after, keeping the two matching.
            foreach (var view in xviews.Elements("view"))
            {
                foreach (var carousel in view.Elements("carousel"))
                {
                    if (carousel.Attribute("id").Value == currentCarousel.id)
                    {
                        carousel.SetAttributeValue("id", text);
                    }
                }
            }
            foreach (View view in scene.viewList)
            {
                int carouselRIndex = view.carousels.FindIndex(x => x == currentCarousel.id);
                if (carouselRIndex >= 0) view.carousels[carouselRIndex] = text;
            }

            
            IVE_Main.manager.GetCurrentSceneCarouselElement().SetAttributeValue("id", text);
            Carousel scarousel = scene.carouselList.Find((Carousel x) => x.id == currentCarousel.id);
            if (scarousel != null)
            {
                scarousel.id = text;
            }
            currentCarousel.go.name = text;
            IVE_Timeline.Instance.InitTimeline(timelines);
            if (carouselIndex >= 0) ActionManager.Instance.MenuBarAction.UpdateChartShowOption();
            flag = true;
        }
        if (Changes())
        {
            EditedConfig.Set();
            var icxml = IVE_Main.manager.GetCurrentSceneCarouselElement();
            // The (int?) cast yields null for a config element without an index attribute, so such
            // an element never matches.
            var cfel = icxml.Elements("config").FirstOrDefault(x => (int?)x.Attribute("index") == EditedConfig.index);
            // Keep a single config element of this index. The old one is dropped and the new one is
            // added at the end of the carousel element.
            if (cfel != null) cfel.Remove(); //Delete config element
            icxml.Add(EditedConfig.GetElement()); //reinsert config element at end of xml
            // Making the baseline equal to the saved copy makes Changes return false until the
            // next edit.
            OriginalConfig.CopyFrom(EditedConfig);
            flag = true;
        }
        if (flag)
        {
            IVE_Main.manager.Save();
            // Reinitializing takes a new baseline from the carousel and refreshes the dropdown,
            // which picks up a new name.
            InitCarousels();
            Engine.Message("Salvato il carousel " + currentCarousel.id + " della scena " + currentScene.id);
        }
        // Saving is cleared whether or not anything was written.
        Saving = false;
    }
    protected override bool Changes()
    {
        // With no carousel or baseline there is nothing to compare, so no change is reported.
        if (currentCarousel == null || OriginalConfig == null)
        {
            return false;
        }
        // A pending rename counts as a change even when the config itself is equal.
        if (controller.CarouselNameField.text != currentCarousel.id)
        {
            return true;
        }
        return !OriginalConfig.Equals(EditedConfig);
    }
    void FixedUpdate()
    {        
        // Polls at the physics rate, only while the base class allows updates.
        if (!CanUpdate) return;
        UpdateCurrentElements();
    }
    /// <summary>
    /// Detects scene or carousel switches made elsewhere by comparing the manager's current
    /// references with the cached ones. On a switch, or when forced, it fades the carousel's chart
    /// objects if the chart lists it, and reinitializes. EditedConfig is then realigned: it is
    /// cleared when there is no config and cloned when the carousel's current config index differs.
    /// </summary>
    void UpdateCurrentElements(bool forceInit = false)
    {
        bool sceneChange = false;
        var scene = IVE_Main.manager.GetCurrentScene();
        var carousel = scene.GetCurrentCarousel();
        CarouselConfig config = null;
        if (carousel != null)
        {
            config = carousel.GetCurrentConfig();
        }
        if (scene != currentScene)
        {
            sceneChange = true;
            currentScene = scene;
            currentCarousel = carousel;
        }
        else if (carousel != currentCarousel)
        {
            sceneChange = true;
            currentCarousel = carousel;
        }
        if ((forceInit || sceneChange))
        {

            if (currentCarousel != null)
            {
                var thisChartData = IVE_MainChart.ChartDataManager.GetChartData();
                // The fade runs only for carousels listed in the chart options, and only when
                // chart data exists.
                if (thisChartData != null && thisChartData.Option.Carousels.Contains(currentCarousel.id))
                {
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(currentCarousel.id);
                }
            }
            InitCarousels();
            if (currentCarousel != null)
            {
                config = currentCarousel.GetCurrentConfig();
            }
        }
        if (config == null)
        {
            EditedConfig = null;
        }
        else if (EditedConfig.index != config.index)
        {
            EditedConfig = config.Clone();
        }
        if (currentCarousel != null && Pylon_Carousel && Pylon_Carousel.activeSelf)
        {
            // Keeps the placeholder pylon at the carousel's position on every tick while it is
            // visible.
            Pylon_Carousel.transform.position = currentCarousel.go.transform.position;
        }
    }
}
