/*
 * Edits the chart-wide Option of the current chart data in the ChartOptionsController window,
 * following the same edit-and-snapshot pattern as the cluster editor. EditedOption is the live
 * option object that the UI handlers write into, and OriginalOption is a copy used for Reset and
 * change detection. ApplyChanges swaps the scene's chart XML element for the edited option and
 * saves it, reinitialising chart data when the slot number changed. FixedUpdate keeps the cached
 * cluster type and content in step and refreshes the text controller and window title. The try
 * buttons preview fades and chart animations with the current slider values.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class ChartOptionsAction : BaseAction
{
    ChartOptionsController controller;
    public override bool GlobalCoordinate
    {
        get { return controller.positionVectorController.GlobalCoordinate; }
    }

    /// <summary>
    /// EditedOption is chartData.Option itself, so edits act on the live chart; OriginalOption is a
    /// separate copy.
    /// </summary>
    BelneTec.Option EditedOption;
    BelneTec.Option OriginalOption;

    /// <summary>
    /// Cached by UpdateType from the current cluster and content; the try buttons use Type to
    /// choose between Simulate and the per-type Play.
    /// </summary>
    BelneTec.DataSetType Type;
    BelneTec.Content CurrentContent;

    Vector3 cameraCoordinateStartPos;

    bool applyingChanges;

    void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<ChartOptionsController>();
        InitWindowController(controller);

        controller.OnLookAtCameraToggle += (bool value) => EditedOption.LookAtCamera = value;

        controller.OnNumberSlider += (int value) => EditedOption.SlotNumber = value;
        controller.OnExtraSpaceSlider += (float value) => EditedOption.SlotExtraSpace = value;

        controller.OnText3dChanged += (string value) => EditedOption.Text3d = value;
        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnRotationChanged += (Vector3 value) => EditedOption.Text3dPlace.rot = value;
        controller.OnScaleChanged += (Vector3 value) => EditedOption.Text3dPlace.scale = value;

        // On an unknown name, TryParse writes the enum's default value into the option field.
        controller.OnEffectOutDrop += (string value) => Enum.TryParse(value, out EditedOption.FadeEffectOut);
        controller.OnEffectInDrop += (string value) => Enum.TryParse(value, out EditedOption.FadeEffectIn);
        controller.OnFadeInTimeSlider += (float value) => EditedOption.FadeTimeIn = value;
        controller.OnFadeOutTimeSlider += (float value) => EditedOption.FadeTimeOut = value;
        controller.OnEffectOutSlidingSlider += (float value) => EditedOption.EffectOutSlidingSpace = value;
        controller.OnEffectInSlidingSlider += (float value) => EditedOption.EffectInSlidingSpace = value;

        controller.OnTryAnimationSwitchBtn += () =>
        {
            BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
            if (chartData == null) return;
            // A fade needs at least two items counted across content and carousels; one content
            // item and no carousels does nothing.
            if (chartData.Content.Count + chartData.Option.Carousels.Count < 2) return;
            IVE_MainChart.ChartDataManager.FadeNext();
        };

        controller.OnAnimationTimeInfostandSlider += (float value) => EditedOption.AnimationTime = value;
        controller.OnTryAnimationInfostandBtn += () =>
        {
            if (Type == BelneTec.DataSetType.Graph)
                IVE_MainChart.ChartDataManager.Simulate();
        };
        controller.OnBarModeDrop += ChartAnimationMode;
        controller.OnPieModeDrop += ChartAnimationMode;
        controller.OnTryAnimationChartBtn += TryChartAnimation;

        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += () => StartCoroutine(ApplyChanges());

        adc = "Vuoi salvare le modifiche delle Chart Options?";
    }

    /// <summary>
    /// Open validates the current cluster first and returns without a window if it fails.
    /// UpdateType runs before SetOption so that the cached type is ready when the controller
    /// initialises.
    /// </summary>
    public override void Open()
    {
        if (!ValidateCluster(true).Item1)
            return;
        enabled = true;

        UpdateType();

        SetOption();

        UIManager.ShowWindow<ChartOptionsController>(10, 50);

        controller.Initialize(true);
    }

    /// <summary>
    /// Copies the snapshot back into the live option object in place, then repopulates the
    /// controls.
    /// </summary>
    protected override void Reset()
    {
        EditedOption.CopyFrom(OriginalOption);
        controller.Initialize(EditedOption);
        Resetting = false;
    }

    public void SetOption()
    {
        // Both are cleared first, so a missing manager or missing chart data leaves Changes
        // returning false.
        EditedOption = OriginalOption = null;

        if (!IVE_MainChart.ChartDataManager) return;

        BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData == null) return;

        EditedOption = chartData.Option;

        OriginalOption = new BelneTec.Option();
        OriginalOption.CopyFrom(EditedOption);

        Reset();
    }

    /// <summary>
    /// Same scheme as the cluster editor: local mode anchors at the current Text3d position and
    /// zeroes the field.
    /// </summary>
    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionVectorController.SetValue(EditedOption.Text3dPlace.pos);
        }
        else
        {
            cameraCoordinateStartPos = EditedOption.Text3dPlace.pos;

            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// In local mode the value is an offset from the anchor along the camera's right, up and
    /// forward axes.
    /// </summary>
    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedOption.Text3dPlace.pos = value;
        }
        else
        {
            Vector3 endPos = cameraCoordinateStartPos +
                             Camera.main.transform.right.normalized * value.x +
                             Camera.main.transform.up.normalized * value.y +
                             Camera.main.transform.forward.normalized * value.z;

            EditedOption.Text3dPlace.pos = endPos;
        }
    }

    /// <summary>
    /// Removes any existing chart element and inserts the edited one right after the environment
    /// element, or first when there is none, then saves the scene.
    /// </summary>
    IEnumerator ApplyChanges()
    {
        XElement element = IVE_Main.manager.GetCurrentSceneElement();

        if (element.Element("chart") != null)
        {
            element.Element("chart").Remove();
        }

        var oldChartNode = element.Element("environment");
        if (oldChartNode != null)
            oldChartNode.AddAfterSelf(EditedOption.GetElement());
        else
            element.AddFirst(EditedOption.GetElement());

        IVE_Main.manager.Save();

        // A slot number change needs a full Init, after which SetOption takes a fresh snapshot;
        // applyingChanges pauses FixedUpdate meanwhile.
        if (EditedOption.SlotNumber != OriginalOption.SlotNumber)
        {
            applyingChanges = true;
            yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
            SetOption();
            applyingChanges = false;
        }
        else
        {
            OriginalOption.CopyFrom(EditedOption);
        }

        Engine.Message("Modifiche Effettuate!");
    }

    void ChartAnimationMode(string obj)
    {

    }

    /// <summary>
    /// Graph only runs Simulate. Other types play for the chart time minus the label in and out
    /// times when label time is shown; example: 10 minus 2 minus 3 leaves 7. The drop-down text is
    /// parsed with Enum.Parse, which throws on an unknown name.
    /// </summary>
    void TryChartAnimation()
    {
        if (Type == BelneTec.DataSetType.Graph)
        {
            IVE_MainChart.ChartDataManager.Simulate();
            return;
        }

        BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData == null || chartData.Cluster.Count == 0) return;
        bool lbTime = controller.ShowLabelTime(Type);
        float chartTime = controller.AnimationTimeChartSlider.value;
        if (lbTime) chartTime -= controller.LabelInTimeSlider.value + controller.LabelOutTimeSlider.value;

        // The manager is chosen by the current cluster's own type, read here again instead of from
        // the cached Type.
        switch (chartData.GetCurrentCluster().Type)
        {
            case BelneTec.DataSetType.Graph:
                IVE_Graph_Manager graphManager = chartData.GetCurrentCluster().Go.GetComponentInChildren<IVE_Graph_Manager>();

                StartCoroutine(graphManager.Play(chartTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value));
                break;
            case BelneTec.DataSetType.Bar:
                IVE_Bar_Manager barManager = chartData.GetCurrentCluster().Go.GetComponentInChildren<IVE_Bar_Manager>();

                IVE_Bar_Manager.AnimationMode animationMode = (IVE_Bar_Manager.AnimationMode)
                    System.Enum.Parse(typeof(IVE_Bar_Manager.AnimationMode), controller.BarModeDrop.value);
                StartCoroutine(barManager.Play(chartTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value, animationMode));
                break;
            case BelneTec.DataSetType.Pie:
                IVE_Pie_Manager pieManager = chartData.GetCurrentCluster().Go.GetComponentInChildren<IVE_Pie_Manager>();

                IVE_Pie_Manager.AnimationMode animationMode2 = (IVE_Pie_Manager.AnimationMode)
                    System.Enum.Parse(typeof(IVE_Pie_Manager.AnimationMode), controller.PieModeDrop.value);

                StartCoroutine(pieManager.Play(chartTime, controller.LabelInTimeSlider.value, controller.LabelOutTimeSlider.value, animationMode2));
                break;
        }
    }

    void SetTitle()
    {
        string title = "Chart Options";
        if (Changes()) title = $"(*){title}";
        controller.WindowController.SetTitleWindow(title);
    }

    protected override bool Changes()
    {
        if (EditedOption != null && !EditedOption.Equals(OriginalOption))
            return true;

        return false;
    }

    /// <summary>
    /// The tab and label-time display are reset only when the current content object changes, not
    /// on every call.
    /// </summary>
    void UpdateType()
    {
        var chartData = IVE_MainChart.ChartData;
        if (chartData == null)
            return;
        if (chartData.GetCurrentCluster() != null)
            Type = chartData.GetCurrentCluster().Type;

        if (CurrentContent != chartData.CurrentContent)
        {
            controller.ResetTab();
            controller.ShowLabelTime();
            CurrentContent = chartData.CurrentContent;
        }
    }

    /// <summary>
    /// Skipped while a slot-number reinit is running; otherwise it refreshes the type, the 3D text
    /// controller and the title every fixed step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!CanUpdate || applyingChanges) return;

        UpdateType();

        IVE_MainChart.ChartDataManager.UpdateTextController();

        SetTitle();
    }
}
